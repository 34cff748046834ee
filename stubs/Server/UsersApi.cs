// Stand-in for the backend's users API: presence heartbeats.
namespace Stubs.Server;

public static class UsersApi
{
    public record Heartbeat(int UserId);

    public static void MapUsers(this WebApplication app, Store store)
    {
        app.MapPost("/api/users/heartbeat", (Heartbeat req) =>
        {
            lock (store)
            {
                var user = store.FindUser(req.UserId);
                if (user == null) return Results.NotFound();
                user.LastSeen = DateTime.UtcNow;
                return Results.Ok();
            }
        });
    }
}
