// Stand-in backend's demo data, for a person trying the app with ./start.sh --demo: one account with
// one video, so the feed has an item (recording starts from a feed item).
namespace Stubs.Server;

public static class DemoData
{
    public static void Seed(Store store, string origin)
    {
        lock (store)
        {
            var demo = store.AddUser("Demo", "Dancer", "demo@lorneza.example", "+27820000000", "demo123");
            (demo.Latitude, demo.Longitude, demo.LastSeen) = (-33.9249, 18.4241, DateTime.UtcNow);

            // A 20-second video in the phone's stand-in media format: a key frame and a sound sample a second.
            var lines = new List<string> { "LORNEZA-STANDIN-MEDIA 20000000", "track video/avc 640 360", "track audio/mp4a-latm 0 0" };
            for (int second = 0; second <= 20; second++)
                lines.AddRange([$"sample 0 {second * 1_000_000L} 1 AAAA", $"sample 1 {second * 1_000_000L} 0 AAAA"]);
            var key = Guid.NewGuid().ToString("N");
            store.Media[key] = new MediaFile("video/mp4", System.Text.Encoding.UTF8.GetBytes(string.Join("\n", lines) + "\n"));

            store.Videos.Add(new Video
            {
                Id = store.NextId(), UsersId = demo.Id, VideoUrl = $"{origin}/media/{key}/welcome.mp4", Title = "Welcome to the party",
                Caption = "Welcome to the party", CaptionStyle = "bold", Latitude = demo.Latitude, Longitude = demo.Longitude, UploadedAt = DateTime.UtcNow,
            });
        }
    }
}
