// Stand-in for the backend's videos API: the feed, a user's videos, upload (file, thumbnail, caption
// styling, location) and delete, likes per user and likers; the files are served from the media store.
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

        app.MapPost("/api/videos/upload", async (HttpRequest http) =>
        {
            var form = await http.ReadFormAsync();
            if (form.Files["video"] is not { } file || !int.TryParse(form["userId"], out var userId)) return Results.BadRequest();
            double Number(string name, double fallback)
                => double.TryParse(form[name], System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : fallback;
            string Stored(IFormFile upload)
            {
                using var bytes = new MemoryStream();
                upload.CopyTo(bytes);
                return MediaApi.Save(store, http, upload.FileName, new MediaFile(upload.ContentType ?? "application/octet-stream", bytes.ToArray()));
            }
            lock (store)
            {
                if (store.FindUser(userId) == null) return Results.BadRequest();
                var video = new Video
                {
                    Id = store.NextId(), UsersId = userId, VideoUrl = Stored(file),
                    ThumbnailUrl = form.Files["thumbnail"] is { } thumb ? Stored(thumb) : "",
                    Title = form["caption"].ToString(), Caption = form["caption"].ToString(),
                    CaptionColor = form["captionColor"].FirstOrDefault() ?? "#FFFFFF", CaptionStyle = form["captionStyle"].FirstOrDefault() ?? "plain",
                    CaptionFontSize = Number("captionFontSize", 16), CaptionPositionX = Number("captionPositionX", 0.5), CaptionPositionY = Number("captionPositionY", 0.8),
                    Latitude = Number("latitude", 0), Longitude = Number("longitude", 0), UploadedAt = DateTime.UtcNow,
                };
                store.Videos.Add(video);
                return Results.Ok(video.Id);
            }
        });

        app.MapDelete("/api/videos/{videoId:int}", (int videoId, int userId) =>
        {
            lock (store)
                return store.Videos.RemoveAll(v => v.Id == videoId && v.UsersId == userId) > 0 ? Results.Ok() : Results.NotFound();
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
