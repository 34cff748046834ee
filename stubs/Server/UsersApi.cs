// Stand-in for the backend's users API: users by id or by email or phone, blocks, presence heartbeats
// and leaving live.
namespace Stubs.Server;

public static class UsersApi
{
    public record Heartbeat(int UserId);

    public static void MapUsers(this WebApplication app, Store store)
    {
        app.MapPost("/api/users/heartbeat", (Heartbeat req, HttpContext http) =>
        {
            lock (store)
            {
                var user = store.FindUser(req.UserId);
                if (user == null) return Results.NotFound();
                user.LastSeen = DateTime.UtcNow;
                user.LastIp = http.Connection.RemoteIpAddress?.MapToIPv4().ToString();
                return Results.Ok();
            }
        });

        app.MapGet("/api/users/{userId:int}", (int userId) =>
        {
            lock (store) return store.FindUser(userId) is { } user ? Results.Ok(user) : Results.NotFound();
        });

        app.MapGet("/api/users/lookup", (string? email, string? phone) =>
        {
            lock (store) return store.FindByEmailOrPhone(email, phone) is { } user ? Results.Ok(user) : Results.NotFound();
        });

        app.MapPost("/api/users/block", (ChatsApi.BlockRequest req) =>
        {
            lock (store) return ChatsApi.AddBlock(store, req.UserId, req.BlockedUserId);
        });

        app.MapPost("/api/live/leave", (Heartbeat req) =>
        {
            lock (store)
            {
                if (store.FindUser(req.UserId) is not { } user) return Results.NotFound();
                user.IsLooking = false;
                return Results.Ok();
            }
        });
    }
}
