// Stand-in for the nearby-search server: who is around the requester (found by the address it
// sends), how far by great-circle distance, and how long since each was seen, leaving out accounts
// pending deletion; kicks and tool lists.
using Microsoft.AspNetCore.SignalR;

namespace Stubs.Server;

public static class NearbyApi
{
    public record Kick(string MyId, string OpponentId);
    public record ToolList(string Ip, List<string> Tools);

    public static void MapNearby(this WebApplication app, Store store)
    {
        app.MapGet("/ip.php", (HttpContext http) => http.Connection.RemoteIpAddress?.MapToIPv4().ToString() ?? "");

        app.MapGet("/search.php", (string distance, string ip, int? online, int? looking) =>
        {
            var radiusKm = RadiusKm(distance);
            if (radiusKm == null) return Results.BadRequest("Unknown distance.");
            lock (store)
            {
                var me = store.Users.Where(u => u.LastIp == ip).MaxBy(u => u.LastSeen);
                if (me == null) return Results.NotFound("No user at this address.");
                if (looking != null) me.IsLooking = looking == 1;
                var now = DateTime.UtcNow;
                var found = store.Users
                    .Where(u => u != me && u.LastSeen != null && u.DeletionScheduledFor == null && (online != 1 || u.IsLoggedIn))
                    .Select(u => new { u.Id, u.FullName, Km = Kilometres(me, u), Hours = (now - u.LastSeen!.Value).TotalHours, u.IsLoggedIn })
                    .Where(u => u.Km <= radiusKm)
                    .OrderBy(u => u.Km)
                    .Select(u => new { UserId = u.Id, Name = u.FullName, Distance = u.Km, u.Hours, Status = u.IsLoggedIn ? 1 : 0 })
                    .ToList();
                return Results.Ok(found);
            }
        });

        app.MapPost("/kick.php", (Kick kick) =>
        {
            lock (store) store.Kicks.Add((kick.MyId, kick.OpponentId));
            return Results.Ok();
        });

        app.MapPost("/tools.php", (ToolList list) =>
        {
            lock (store) store.Tools[list.Ip] = list.Tools;
            return Results.Ok();
        });
    }

    /// <summary>The radius of a distance text such as "10 km", "5 miles", "10000 m" or "32000 ft", in km.</summary>
    public static double? RadiusKm(string text)
    {
        var parts = text.Trim().Split(' ', 2);
        if (parts.Length < 2 || !double.TryParse(parts[0], System.Globalization.CultureInfo.InvariantCulture, out var value)) return null;
        return parts[1] switch
        {
            "km" => value,
            "mile" or "miles" => value * 1.609344,
            "m" => value / 1000,
            "ft" => value * 0.0003048,
            _ => null,
        };
    }

    /// <summary>Great-circle distance between two users' coordinates.</summary>
    public static double Kilometres(User a, User b)
    {
        double Rad(double degrees) => degrees * Math.PI / 180;
        double dLat = Rad(b.Latitude - a.Latitude), dLon = Rad(b.Longitude - a.Longitude);
        double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(a.Latitude)) * Math.Cos(Rad(b.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
        return 2 * 6371.0088 * Math.Asin(Math.Sqrt(h));
    }
}

/// <summary>Stand-in for the backend's SignalR chat hub: a call from a search result sends a chat invite.</summary>
public class ChatHub(Store store) : Hub
{
    public bool SendChatInvite(int fromUserId, int toUserId)
    {
        lock (store) return ChatsApi.SendInvite(store, fromUserId, toUserId) is IStatusCodeHttpResult { StatusCode: 200 };
    }
}
