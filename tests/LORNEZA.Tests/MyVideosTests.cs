/*
 * Covers the user's own uploads page and the record, upload, delete and comment flows that start
 * from the video screens. They are driven through Screen and checked against TestHost.Store and
 * the local VideoCacheService. Open picks an Options entry and waits for either video page. Model
 * reads the current page's view model, so each call reflects the page shown at that moment.
 * Several steps run inside TestHost.ServerPaused so the test can see in-between states, such as
 * upload progress or cached lists, before the server answers.
 */
using LORNEZA.Services;
using LORNEZA.ViewModels;
using Stubs.Device;
using Xunit;

namespace LORNEZA.Tests;

public class MyVideosTests
{
    /// <summary>
    /// Either page type ends the wait, since the option decides which one opens; it does not check
    /// which.
    /// </summary>
    private static async Task Open(Screen screen, string option)
    {
        screen.Tap("Options");
        screen.Tap(option);
        await screen.Until(() => screen.CurrentPage is VideoFilterPage or MyVideosPage);
    }

    /// <summary>
    /// The cast throws if the current page binds a different model type.
    /// </summary>
    private static T Model<T>(Screen screen) => (T)screen.CurrentPage.BindingContext;

    [Fact]
    public async Task My_uploads_lists_and_plays_the_users_own_videos_or_the_empty_view()
    {
        var me = TestHost.NewUser();
        var older = TestHost.AddVideo(me, 20, caption: "older", minutesAgo: 1);
        var newer = TestHost.AddVideo(me, 12, caption: "newer");
        // Another user's video, which My Uploads must leave out.
        TestHost.AddVideo(TestHost.NewUser("Sipho"), 10, caption: "not mine");
        var screen = await TestHost.LogIn(me);
        await Open(screen, "My Uploads");

        await screen.WaitForText($"(video {newer.VideoUrl}: playing");
        // Newest first, and the newest one is playing.
        Assert.Equal([newer.Id, older.Id], Model<VideolistViewModel>(screen).FilteredVideolist.Select(v => v.Id));
        Screen.Swipe(screen.FindAll<CarouselView>().Single());
        await screen.WaitForText($"(video {older.VideoUrl}: playing");

        // A fresh user with no uploads shows the empty view.
        screen = await TestHost.LogIn(TestHost.NewUser("Empty"));
        await Open(screen, "My Uploads");
        await screen.WaitForText("No videos yet.");
    }

    [Fact]
    public async Task Recording_from_a_filtered_feed_uploads_with_progress_and_shows_everywhere()
    {
        var me = TestHost.NewUser();
        var sipho = TestHost.NewUser("Sipho");
        var far = TestHost.AddVideo(sipho, 10, caption: "far off");
        // Two videos lie inside 10 km of the phone's position; "far off" is added without
        // coordinates and is the one the filter leaves out.
        TestHost.AddVideo(sipho, 10, -33.92, 18.42, "already here");
        TestHost.AddVideo(sipho, 10, -33.93, 18.42, "just nearby", minutesAgo: 1);
        Phone.Location = new Location(-33.92, 18.42);
        var screen = await TestHost.LogIn(me);
        await Open(screen, "Search");
        await screen.WaitForText("already here");
        screen.Pick("Select Distance", "10 km");
        screen.Tap("Apply");
        await screen.WaitForText("WITHIN 10 KM");
        var carousel = screen.FindAll<CarouselView>().Single();
        // Moves off position 0 so the later check that the upload resets the carousel proves
        // something.
        Screen.Swipe(carousel);
        await screen.WaitForText("just nearby");
        var before = TestHost.Store.Videos.Count;

        // A cancelled recording must show no dialog and add nothing; the 300 ms delay gives any
        // wrong reaction time to appear.
        Camera.CancelNext = true;
        screen.Tap(screen.Find("image capture_icon.png"));
        await Task.Delay(300);
        Assert.Null(screen.Dialog);
        Assert.Equal(before, TestHost.Store.Videos.Count);

        var feed = Model<VideoFilterViewModel>(screen);
        // The stub camera hands back a 75 s recording on the next capture.
        Camera.NextRecordingSeconds = 75;
        screen.Tap(screen.Find("image capture_icon.png"));
        var caption = await screen.WaitForDialog();
        // Pausing the server holds the upload open so the uploading text and progress can be seen.
        using (new TestHost.ServerPaused())
        {
            caption.Answer("my first upload");
            await screen.WaitForText("Uploading video…");
            // Progress reports land in any order here (the phone has no UI thread to keep them in
            // order), so the test sees that progress shows, not which report came last.
            await screen.Until(() => feed.UploadProgress > 0);
        }
        // Waits until the resumed server has stored the upload under the signed-in user.
        var video = await Task.Run(async () =>
        {
            await TestHost.Until(() => TestHost.Store.Videos.Any(v => v.UsersId == me.Id));
            return TestHost.Store.Videos.Single(v => v.UsersId == me.Id);
        });
        // The caption typed and the phone's position are saved with the video.
        Assert.Equal(("my first upload", -33.92, 18.42), (video.Caption, video.Latitude, video.Longitude));

        // The new video joins the filtered feed while the far one stays out, so the active filter
        // survives the upload.
        await screen.Until(() => feed.DisplayVideolist is var shown && shown.Any(v => v.Id == video.Id) && shown.All(v => v.Id != far.Id));
        Assert.False(feed.IsUploading);
        await screen.Until(() => feed.CurrentVideo?.Id == video.Id);
        // The new video becomes current, and the carousel is back at position 0 showing it.
        Assert.Equal((0, feed.CurrentVideo), (carousel.Position, carousel.CurrentItem));
        await screen.Back();
        await Open(screen, "My Uploads");
        await screen.WaitForText($"(video {video.VideoUrl}: playing");
    }

    [Fact]
    public async Task Deleting_a_video_needs_confirming_and_cancel_keeps_it()
    {
        var me = TestHost.NewUser();
        var keep = TestHost.AddVideo(me, 10, caption: "keep me", minutesAgo: 1);
        var doomed = TestHost.AddVideo(me, 10, caption: "delete me");
        var screen = await TestHost.LogIn(me);
        // Opening the feed first fills the local cache, so My Uploads can still list the videos
        // while the server is paused.
        await Open(screen, "Search");
        await screen.WaitForText("delete me");
        await screen.Back();

        using (new TestHost.ServerPaused())
        {
            await Open(screen, "My Uploads");
            await screen.WaitForText("delete me");
            screen.Tap(screen.Find("image ic_trash.png"));
            await screen.WaitForText("Delete Video?");
            // Cancel hides the alert and keeps the video in the list.
            screen.Tap(screen.Find("Cancel"));
            await screen.Until(() => !Model<VideolistViewModel>(screen).IsAlertVisible);
            Assert.Contains(Model<VideolistViewModel>(screen).FilteredVideolist, v => v.Id == doomed.Id);

            screen.Tap(screen.Find("image ic_trash.png"));
            await screen.WaitForText("Delete Video?");
        }
        // Once the server resumes, every item must finish loading before Delete is confirmed.
        await screen.Until(() => Model<VideolistViewModel>(screen).FilteredVideolist.All(v => !v.IsLoading));
        screen.Tap(screen.Find("Delete"));
        await screen.Until(() => Model<VideolistViewModel>(screen).FilteredVideolist.All(v => v.Id != doomed.Id));
        // The delete reaches both the server store and the local cache, and the other video stays.
        Assert.DoesNotContain(TestHost.Store.Videos, v => v.Id == doomed.Id);
        Assert.Contains(TestHost.Store.Videos, v => v.Id == keep.Id);
        Assert.DoesNotContain(await new VideoCacheService().GetAllAsync(), v => v.Id == doomed.Id);
    }

    [Fact]
    public async Task Comments_comment_likes_and_likers_open_profiles()
    {
        var me = TestHost.NewUser();
        var video = TestHost.AddVideo(TestHost.NewUser("Lerato"), 10, caption: "talk about me");
        // The signed-in user already likes the video, so the likers popup later has someone to
        // show.
        video.Likers.Add(me.Id);
        var screen = await TestHost.LogIn(me);
        await Open(screen, "Search");
        await screen.WaitForText("talk about me");
        // Kept so the comment count can be read on the feed item after moving to the comments
        // page.
        var item = Model<VideoFilterViewModel>(screen).CurrentVideo;

        screen.Tap(screen.Find("image ic_chat.png"));
        await screen.WaitForPage<VideoPage>();
        await screen.WaitForText("No comments yet.");
        screen.Type("Add a comment", "what a night");
        screen.Tap("Post");
        await screen.WaitForText("Thandi Nkosi (just now): what a night");
        // Posting raises the count on the feed item held from the previous page.
        Assert.Equal(1, item.CommentsCount);

        screen.Tap("Reply");
        await screen.WaitForDialog();
        // An empty answer to the reply prompt yields the "Write something first" message instead
        // of a reply.
        Assert.Null(await screen.Run("answer"));
        Assert.Equal("Write something first, or try again.", (await screen.WaitForDialog()).Message);
        screen.Dialog!.Answer("OK");
        screen.Tap("Reply");
        (await screen.WaitForDialog()).Answer("same here");
        await screen.WaitForText("[Likers]\nThandi Nkosi (just now): same here");
        Assert.Equal(2, item.CommentsCount);

        // The comment's like button shows its count; tapping it flips between 🤍 0 and ❤️ 1.
        screen.Tap("🤍 0");
        await screen.WaitForText("❤️ 1");
        screen.Tap("Likers");
        await screen.WaitForText("--- popup ---");
        await screen.WaitForText("Liked by");
        // Splitting on the popup marker limits the search to the popup's content.
        await screen.Until(() => screen.Render().Split("--- popup ---")[1].Contains("Thandi"));
        await screen.Back();
        screen.Tap("❤️ 1");
        await screen.WaitForText("🤍 0");

        // "likes" opens the video's likers; tapping one opens their profile and the popup closes.
        screen.Tap("likes");
        await screen.Until(() => screen.Render().Split("--- popup ---").Last().Contains("Thandi"));
        screen.Tap(screen.Find("Thandi", "Thandi"));
        await screen.WaitForPage<ProfilePage>();
        await screen.WaitForText("Thandi Nkosi");
        await screen.Until(() => !screen.Render().Contains("--- popup ---"));
    }
}
