/*
 * Runs three app services against the shared test backend and checks what each leaves behind. The
 * heartbeat test clears the user's last-seen time after stopping, so any later beat would show.
 * The cache test inserts rows out of id order to show the given order is kept. The prefetch test
 * pauses the server so cancellation happens before any download can finish.
 */
using LORNEZA.Models;
using LORNEZA.Services;
using Stubs.Server;
using Xunit;

namespace LORNEZA.Tests;

public class ServicesTests
{
    [Fact]
    public async Task A_stopped_heartbeat_does_not_resume()
    {
        var user = TestHost.NewUser();
        var heartbeat = new HeartbeatService();

        heartbeat.Start(user.Id);
        // Proves beats reach the server before testing Stop.
        await TestHost.Until(() => user.LastSeen != null);
        heartbeat.Stop();
        user.LastSeen = null;
        heartbeat.Resume();
        await Task.Delay(300);
        Assert.Null(user.LastSeen);
    }

    [Fact]
    public async Task Video_cache_keeps_the_order_and_each_field_and_reads_by_user()
    {
        var cache = new VideoCacheService();
        await cache.ReplaceCacheAsync([
            new VideoModel { Id = 502, UsersId = 8 },
            new VideoModel { Id = 501, UsersId = 7, Caption = "sunset", CaptionFontSize = 20, ProfilePicturePath = "http://pics.example/7.jpg" },
        ]);

        Assert.Equal([502, 501], (await cache.GetAllAsync()).Select(row => row.Id));

        var mine = VideoCacheService.ToVideoModel(Assert.Single(await cache.GetByUserAsync(7)));
        Assert.Equal((501, "sunset", 20, "http://pics.example/7.jpg"), (mine.Id, mine.Caption, mine.CaptionFontSize, mine.ProfilePicturePath));
    }

    [Fact]
    public async Task Prefetch_downloads_served_videos_and_cancels_the_others()
    {
        string Serve(byte[] data)
        {
            var key = Guid.NewGuid().ToString("N");
            // The server reads the store under the same lock.
            lock (TestHost.Store) TestHost.Store.Media[key] = new MediaFile("video/mp4", data);
            return $"{TestHost.Url}/media/{key}/clip.mp4";
        }
        var keep = Serve([9, 8, 7]);
        var drop = Serve(new byte[4096]);
        var prefetch = new VideoPrefetchService();

        Assert.Null(prefetch.GetLocalPathIfCached(keep));
        // Holding the store lock stalls both downloads until CancelAllExcept has run.
        using (new TestHost.ServerPaused())
        {
            prefetch.PrefetchInBackground(drop);
            prefetch.PrefetchInBackground(keep);
            prefetch.CancelAllExcept([keep]);
        }

        await TestHost.Until(() => prefetch.GetLocalPathIfCached(keep) != null);
        Assert.Equal([9, 8, 7], await File.ReadAllBytesAsync(prefetch.GetLocalPathIfCached(keep)));
        // Gives a download that wasn't cancelled time to land before checking.
        await Task.Delay(200);
        Assert.Null(prefetch.GetLocalPathIfCached(drop));
    }
}
