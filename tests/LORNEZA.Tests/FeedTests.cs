/*
 * Exercises the video feed page through its view model and the stub MediaElement. Tests seed
 * videos with TestHost.AddVideo, log in, and open the feed through Options then Search. They then
 * check the list order, the distance filter, playback controls, likes, and the links out to the
 * map, the profile and the player. Feed and Player read the current page's binding context on
 * every call, so they always reflect the page shown at that moment. Plays is the shared wait for a
 * given video to be current and actually playing.
 */
using CommunityToolkit.Maui.Views;
using LORNEZA.Services;
using LORNEZA.ViewModels;
using Stubs.Device;
using Stubs.Server;
using Xunit;

namespace LORNEZA.Tests;

public class FeedTests
{
    /// <summary>
    /// Search is tapped straight after Options with no dialog wait; the helper returns once
    /// VideoFilterPage is current.
    /// </summary>
    private static async Task<Screen> OpenFeed(Screen screen)
    {
        screen.Tap("Options");
        screen.Tap("Search");
        await screen.WaitForPage<VideoFilterPage>();
        return screen;
    }

    /// <summary>
    /// The cast throws if another page's model is bound, so call this only while the feed page is
    /// shown.
    /// </summary>
    private static VideoFilterViewModel Feed(Screen screen) => (VideoFilterViewModel)screen.CurrentPage.BindingContext;

    private static MediaElement Player(Screen screen) => ((VideoFilterViewModel)screen.CurrentPage.BindingContext).ActiveVideoModel.Player;

    /// <summary>Waits until the feed plays this video (from its URL, or the file prefetched from it).</summary>
    private static Task Plays(Screen screen, Video video)
        => screen.Until(() => Feed(screen).CurrentVideo?.Id == video.Id && Player(screen).IsPlaying
            && Player(screen).Source?.ToString() is string source && (source == video.VideoUrl || File.Exists(source)));

    [Fact]
    public async Task The_feed_shows_every_video_newest_first_playing_the_first_and_the_cache_on_the_next_visit()
    {
        var me = TestHost.NewUser();
        // The second argument becomes the video's length in seconds (12 renders as 0:12 below).
        // The older video is dated five minutes back, so the newer one must sort first.
        var older = TestHost.AddVideo(TestHost.NewUser("Sipho"), 20, caption: "sunset vibes", minutesAgo: 5);
        var newer = TestHost.AddVideo(me, 12, caption: "club night");
        var screen = await OpenFeed(await TestHost.LogIn(me));

        await screen.WaitForText("club night");
        Assert.Equal(newer.Id, Feed(screen).DisplayVideolist[0].Id);
        Assert.Contains(Feed(screen).DisplayVideolist, v => v.Id == older.Id);
        await Plays(screen, newer);

        // With the server paused, reopening must still list both videos, so they come from the
        // local cache. The current item stays in its loading state because nothing can be fetched.
        await screen.Back();
        using (new TestHost.ServerPaused())
        {
            await OpenFeed(screen);
            await screen.WaitForText("club night");
            Assert.Contains(Feed(screen).DisplayVideolist, v => v.Id == older.Id);
            Assert.True(Feed(screen).CurrentVideo.IsLoading);
        }
    }

    [Fact]
    public async Task Apply_keeps_the_videos_within_the_distance_nearest_first_and_reset_shows_all()
    {
        var me = TestHost.NewUser();
        var uploader = TestHost.NewUser("Lebo");
        // From the phone's position, "right here" is roughly 0.3 km away, "mid way" about 4.3 km
        // and "far away" about 10 km. So 2 km keeps one video, 5 km keeps two, and only Reset
        // brings back the third.
        var far = TestHost.AddVideo(uploader, 10, -26.27, 28.12, "far away");
        var mid = TestHost.AddVideo(uploader, 10, -26.20, 28.09, "mid way");
        var near = TestHost.AddVideo(uploader, 10, -26.205, 28.05, "right here");
        Phone.Location = new Location(-26.2041, 28.0473);
        var screen = await OpenFeed(await TestHost.LogIn(me));
        await screen.WaitForText("right here");
        var carousel = screen.FindAll<CarouselView>().Single();
        // Swiping away from the first item gives the later check that filtering puts the carousel
        // back at position 0 something to prove.
        Screen.Swipe(carousel);

        // Apply with no distance picked shows the Filter Required alert and filters nothing.
        screen.Tap("Apply");
        await screen.WaitForText("Please choose a distance first.");
        screen.Tap(screen.Find("OK"));
        await screen.Until(() => !screen.Render().Contains("Filter Required"));

        screen.Pick("Select Distance", "2 km");
        screen.Tap("Apply");
        await screen.WaitForText("WITHIN 2 KM");
        // Only the nearest video fits in 2 km, and the carousel is reset to its start.
        Assert.Equal([near.Id], Feed(screen).DisplayVideolist.Select(v => v.Id));
        Assert.Equal(0, carousel.Position);

        screen.Pick("Select Distance", "5 km");
        screen.Tap("Apply");
        await screen.WaitForText("WITHIN 5 KM");
        Assert.Equal([near.Id, mid.Id], Feed(screen).DisplayVideolist.Select(v => v.Id));
        // After filtering, the nearest video is the one played.
        await Plays(screen, near);

        screen.Tap("Reset");
        await screen.WaitForText("DISCOVER");
        Assert.Contains(Feed(screen).DisplayVideolist, v => v.Id == far.Id);
        // Reset also clears the picker back to its "-" placeholder.
        Assert.Contains("Select Distance: - ▾", screen.Render());
    }

    [Fact]
    public async Task Swipe_plays_the_next_tap_pauses_and_the_seek_bar_follows_and_seeks()
    {
        var me = TestHost.NewUser();
        var first = TestHost.AddVideo(me, 12, caption: "first");
        // Added last, so it sorts first and is the one playing when the feed opens.
        var second = TestHost.AddVideo(me, 40, caption: "second");
        var screen = await OpenFeed(await TestHost.LogIn(me));
        await Plays(screen, second);

        Screen.Swipe(screen.FindAll<CarouselView>().Single());
        await Plays(screen, first);
        // The video swiped away must stop, not keep playing behind the new one.
        Assert.False(Feed(screen).DisplayVideolist[0].IsPlaying);

        // The first Grid with a gesture recognizer is the tap area over the video; tapping it
        // pauses playback and shows the play icon.
        screen.Tap(screen.FindAll<Grid>().First(g => g.GestureRecognizers.Count > 0));
        await screen.WaitForText(": paused");
        Assert.True(Feed(screen).CurrentVideo.IsPauseIconVisible);
        Assert.Contains("[image ic_play.png]", screen.Render());
        screen.Tap(screen.Find("image ic_play.png"));
        await screen.WaitForText(": playing");

        // The text is elapsed over total time. Sliding to 0.5 of a 12 s video seeks to 6 s. The
        // range allows up to 7 s because playback continues after the seek.
        await screen.WaitForText("0:01 / 0:12");
        Screen.Slide(screen.FindAll<Slider>().Single(), 0.5);
        await screen.WaitForText("0:06 / 0:12");
        Assert.InRange(Player(screen).Position.TotalSeconds, 6, 7);
    }

    [Fact]
    public async Task Likes_change_the_count_icon_server_cache_and_every_open_list()
    {
        var me = TestHost.NewUser();
        var video = TestHost.AddVideo(TestHost.NewUser("Sipho"), 10, caption: "likeable");
        var screen = await OpenFeed(await TestHost.LogIn(me));
        await screen.WaitForText("likeable");
        // A second, separately loaded view model stands in for another open list that must pick up
        // the like without reloading.
        var otherList = new VideoFilterViewModel();
        await otherList.LoadAsync();

        screen.Tap(screen.Find("image ic_heart.png"));
        await screen.WaitForText("[image ic_heart_filled.png]");
        // One tap must reach the server's likers, the other list's count and the cached copy of
        // the video.
        Assert.Contains(me.Id, video.Likers);
        Assert.Equal(1, otherList.DisplayVideolist.Single(v => v.Id == video.Id).LikesCount);
        var cached = (await new VideoCacheService().GetAllAsync()).Single(v => v.Id == video.Id);
        Assert.True(cached.IsLiked);

        screen.Tap(screen.Find("image ic_heart_filled.png"));
        await screen.WaitForText("[image ic_heart.png]");
        // Unliking reverses all three: the server likers, the other list and the icon.
        Assert.Empty(video.Likers);
        Assert.False(otherList.DisplayVideolist.Single(v => v.Id == video.Id).IsLiked);
        otherList.Detach();
    }

    [Fact]
    public async Task The_map_uploader_profile_and_video_player()
    {
        var me = TestHost.NewUser();
        var uploader = TestHost.NewUser("Zodwa");
        var video = TestHost.AddVideo(uploader, 15, -29.85, 31.02, "beach party");
        var screen = await OpenFeed(await TestHost.LogIn(me));
        await screen.WaitForText("beach party");

        screen.Tap(screen.Find("image ic_map_pin.png"));
        // The map pin opens the phone's map at the video's coordinates, which the stub records in
        // Phone.Opened.
        await TestHost.Until(() => Phone.Opened.Contains("map -29.85,31.02"));

        // The default avatar opens the uploader's profile, whose video list leads on to the full
        // player.
        screen.Tap(screen.Find("image default_profile.png"));
        await screen.WaitForPage<ProfilePage>();
        await screen.WaitForText("Zodwa Nkosi");
        await screen.WaitForText("beach party");
        screen.Tap("beach party");
        await screen.WaitForPage<VideoPlayerPage>();
        await screen.WaitForText($"(video {video.VideoUrl}: playing");
        screen.Tap("Pause");
        await screen.WaitForText(": paused");
        screen.Tap("Play");
        await screen.WaitForText(": playing");
        screen.Tap("Stop");
        // Stop leaves the player paused and rewound to 0:00.
        await screen.WaitForText(": paused 0:00");
    }
}
