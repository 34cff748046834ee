// Stand-in for the backend's videos API: the feed, a user's videos, likes per user and likers; the
// video files themselves are served from the media store.
namespace Stubs.Server;

public static class VideosApi
{
    public static void MapVideos(this WebApplication app, Store store)
    {
        app.MapGet("/api/videos", (int? userId) =>
        {
            lock (store) return Results.Ok(store.Videos.OrderByDescending(v => v.UploadedAt).ThenByDescending(v => v.Id).Select(v => View(store, v, userId)).ToList());
        });

        app.MapGet("/api/videos/user/{ownerId:int}", (int ownerId, int? userId) =>
        {
            lock (store)
                return Results.Ok(store.Videos.Where(v => v.UsersId == ownerId).OrderByDescending(v => v.UploadedAt).ThenByDescending(v => v.Id).Select(v => View(store, v, userId)).ToList());
        });

        app.MapPost("/api/videos/{videoId:int}/likes", (int videoId, int userId) => Like(store, videoId, userId, (v, u) => v.Likers.Add(u)));
        app.MapDelete("/api/videos/{videoId:int}/likes", (int videoId, int userId) => Like(store, videoId, userId, (v, u) => v.Likers.Remove(u)));

        app.MapGet("/api/videos/{videoId:int}/likes/users", (int videoId) =>
        {
            lock (store)
            {
                var video = store.Videos.FirstOrDefault(v => v.Id == videoId);
                return Results.Ok(store.Users.Where(u => video?.Likers.Contains(u.Id) == true).ToList());
            }
        });
    }

    /// <summary>A video as the app reads it: with its uploader, counts, and whether the viewer liked it.</summary>
    public static object View(Store store, Video v, int? viewerId)
    {
        var owner = store.FindUser(v.UsersId);
        return new
        {
            v.Id, v.VideoUrl, v.ThumbnailUrl, FilePath = v.VideoUrl, v.Title, v.Caption,
            v.CaptionColor, v.CaptionStyle, v.CaptionFontSize, v.CaptionPositionX, v.CaptionPositionY,
            UploadedBy = owner?.FullName ?? "", v.UsersId, UserFirstName = owner?.Name ?? "", UserLastName = owner?.Surname ?? "",
            ProfilePicturePath = owner?.ProfilePicture ?? "", v.Latitude, v.Longitude,
            UploadedAtString = v.UploadedAt.ToString("yyyy-MM-dd HH:mm:ss"),
            LikesCount = v.Likers.Count, CommentsCount = store.Comments.Count(c => c.VideoId == v.Id),
            IsLiked = viewerId is int id && v.Likers.Contains(id),
        };
    }

    private static IResult Like(Store store, int videoId, int userId, Action<Video, int> change)
    {
        lock (store)
        {
            var video = store.Videos.FirstOrDefault(v => v.Id == videoId);
            if (video == null || store.FindUser(userId) == null) return Results.NotFound();
            change(video, userId);
            return Results.Ok(video.Likers.Count);
        }
    }
}
