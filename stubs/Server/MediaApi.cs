// Stand-in for the backend's media storage: presigned upload URLs, the PUT upload and the public file URL.
namespace Stubs.Server;

public static class MediaApi
{
    public record PresignRequest(int UserId, int ChatId, string? FileName, string? ContentType);

    public static void MapMedia(this WebApplication app, Store store)
    {
        app.MapPost("/api/chats/media-presigned-url", (PresignRequest req, HttpRequest http) =>
        {
            if (string.IsNullOrWhiteSpace(req.FileName)) return Results.BadRequest();
            lock (store)
            {
                if (store.FindUser(req.UserId) == null) return Results.BadRequest();
                var (uploadUrl, publicUrl) = Presign(store, http, req.FileName);
                return Results.Ok(new { uploadUrl, publicUrl });
            }
        });

        app.MapPut("/media/upload/{key}", async (string key, HttpRequest http) =>
        {
            lock (store)
                if (!store.Media.TryGetValue(key, out var existing) || existing != null) return Results.NotFound();
            using var body = new MemoryStream();
            await http.Body.CopyToAsync(body);
            lock (store) store.Media[key] = new MediaFile(http.ContentType ?? "application/octet-stream", body.ToArray());
            return Results.Ok();
        });

        app.MapGet("/media/{key}/{fileName}", (string key, string fileName) =>
        {
            lock (store)
                return store.Media.TryGetValue(key, out var file) && file != null
                    ? Results.File(file.Data, file.ContentType, enableRangeProcessing: true)
                    : Results.NotFound();
        });
    }

    /// <summary>Issues a new key: the URL to PUT the file to, and the URL it is served from after.</summary>
    public static (string UploadUrl, string PublicUrl) Presign(Store store, HttpRequest http, string fileName)
    {
        var (key, uploadUrl, publicUrl) = NewKey(http, fileName);
        store.Media[key] = null;
        return (uploadUrl, publicUrl);
    }

    /// <summary>Keeps a file the server received itself; the URL it is served from.</summary>
    public static string Save(Store store, HttpRequest http, string fileName, MediaFile file)
    {
        var (key, _, publicUrl) = NewKey(http, fileName);
        store.Media[key] = file;
        return publicUrl;
    }

    private static (string Key, string UploadUrl, string PublicUrl) NewKey(HttpRequest http, string fileName)
    {
        var key = Guid.NewGuid().ToString("N");
        var origin = $"{http.Scheme}://{http.Host}";
        return (key, $"{origin}/media/upload/{key}", $"{origin}/media/{key}/{Uri.EscapeDataString(Path.GetFileName(fileName))}");
    }
}
