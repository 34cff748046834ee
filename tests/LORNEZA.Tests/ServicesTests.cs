using LORNEZA.Models;
using LORNEZA.Services;
using Stubs.Server;
using Xunit;

namespace LORNEZA.Tests;

public class ServicesTests
{
    [Fact]
    public async Task Heartbeat_posts_at_once_stops_and_resumes_after_a_pause()
    {
        var user = TestHost.NewUser();
        var heartbeat = new HeartbeatService();

        heartbeat.Start(user.Id);
        await TestHost.Until(() => user.LastSeen != null);
        Assert.True(user.IsLoggedIn);

        heartbeat.Pause();
        user.LastSeen = null;
        heartbeat.Resume();
        await TestHost.Until(() => user.LastSeen != null);

        heartbeat.Stop();
        Assert.False(heartbeat.IsRunning);
        user.LastSeen = null;
        heartbeat.Resume();
        await Task.Delay(300);
        Assert.Null(user.LastSeen);
    }

    [Fact]
    public async Task Video_cache_replaces_reads_updates_likes_and_removes()
    {
        var cache = new VideoCacheService();
        await cache.ReplaceCacheAsync([
            new VideoModel { Id = 501, UsersId = 7, Caption = "sunset", CaptionFontSize = 20 },
            new VideoModel { Id = 502, UsersId = 8, ProfilePicturePath = "http://pics.example/8.jpg" },
        ]);

        Assert.Equal([501, 502], (await cache.GetAllAsync()).Select(v => v.Id).Order());
        var mine = Assert.Single(await cache.GetByUserAsync(7));
        Assert.Equal("sunset", VideoCacheService.ToVideoModel(mine).Caption);
        Assert.Equal(20, VideoCacheService.ToVideoModel(mine).CaptionFontSize);

        await cache.UpdateLikeAsync(502, true, 5);
        var liked = VideoCacheService.ToVideoModel(Assert.Single(await cache.GetByUserAsync(8)));
        Assert.True(liked.IsLiked);
        Assert.Equal(5, liked.LikesCount);
        Assert.Equal("❤️", liked.LikeEmoji);
        Assert.Equal("http://pics.example/8.jpg", liked.ProfilePicturePath);

        await cache.RemoveAsync(501);
        Assert.Equal(502, Assert.Single(await cache.GetAllAsync()).Id);
        await cache.ReplaceCacheAsync([]);
        Assert.Empty(await cache.GetAllAsync());
    }

    [Fact]
    public async Task Prefetch_downloads_served_videos_and_cancels_the_others()
    {
        string Serve(byte[] data)
        {
            var key = Guid.NewGuid().ToString("N");
            lock (TestHost.Store) TestHost.Store.Media[key] = new MediaFile("video/mp4", data);
            return $"{TestHost.Url}/media/{key}/clip.mp4";
        }
        var keep = Serve([9, 8, 7]);
        var drop = Serve(new byte[4096]);
        var prefetch = new VideoPrefetchService();

        Assert.Null(prefetch.GetLocalPathIfCached(keep));
        prefetch.PrefetchInBackground(drop);
        prefetch.PrefetchInBackground(keep);
        prefetch.CancelAllExcept([keep]);

        await TestHost.Until(() => prefetch.GetLocalPathIfCached(keep) != null);
        Assert.Equal([9, 8, 7], await File.ReadAllBytesAsync(prefetch.GetLocalPathIfCached(keep)));
        await Task.Delay(200);
        Assert.Null(prefetch.GetLocalPathIfCached(drop));
    }

    [Fact]
    public void Event_bus_delivers_to_subscribers_until_they_leave()
    {
        var seen = new List<string>();
        Action<int, int, bool> like = (id, n, liked) => seen.Add($"like {id} {n} {liked}");
        Action<int, int> comments = (id, n) => seen.Add($"comments {id} {n}");
        Action<int> uploaded = id => seen.Add($"new {id}");
        VideoEventBus.LikeChanged += like;
        VideoEventBus.CommentCountChanged += comments;
        VideoEventBus.NewVideoUploaded += uploaded;

        VideoEventBus.PublishLikeChanged(3, 10, true);
        VideoEventBus.PublishCommentCountChanged(3, 4);
        VideoEventBus.PublishNewVideoUploaded(9);
        VideoEventBus.LikeChanged -= like;
        VideoEventBus.CommentCountChanged -= comments;
        VideoEventBus.NewVideoUploaded -= uploaded;
        VideoEventBus.PublishLikeChanged(3, 11, false);

        Assert.Equal(["like 3 10 True", "comments 3 4", "new 9"], seen);
    }
}
