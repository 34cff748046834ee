// Stand-in for the backend's account API: registration, login with status, verification codes it makes
// and sends to the outbox (a person reads it at /outbox), password reset with such a code, account
// deletion and restore.
using System.Security.Cryptography;
using System.Text;

namespace Stubs.Server;

public static class AccountsApi
{
    public record Register(string Name, string Surname, string Email, string PhoneNumber, string Password, double Latitude, double Longitude);
    public record Login(string Email, string Password);
    public record EmailCode(string Email, string Code);
    public record EmailTo(string Email);
    public record SmsTo(string Phone);
    public record PasswordRequest(string Password);
    public record CodeRequest(string Code);
    public record Reset(string Identifier, string Code, string Password);

    public static void MapAccounts(this WebApplication app, Store store)
    {
        app.MapPost("/api/users/register", (Register req) =>
        {
            lock (store)
            {
                if (store.FindByEmailOrPhone(req.Email, null) != null)
                    return Results.Conflict(new { error = "An account with this email already exists." });
                if (store.FindByEmailOrPhone(null, req.PhoneNumber) != null)
                    return Results.Conflict(new { error = "An account with this phone number already exists." });
                var user = store.AddUser(req.Name, req.Surname, req.Email, req.PhoneNumber, req.Password);
                (user.Latitude, user.Longitude) = (req.Latitude, req.Longitude);
                return Results.Ok(user);
            }
        });

        app.MapPost("/api/users/login", (Login req) =>
        {
            lock (store)
            {
                var user = store.FindByEmailOrPhone(req.Email, req.Email);
                if (user == null || user.Password != req.Password)
                    return Results.Json(new { success = false, reason = "Invalid email or password." }, statusCode: 401);
                if (user.IsSuspended)
                    return Results.Json(new { success = false, suspended = true, userId = user.Id, reason = user.SuspendReason }, statusCode: 403);
                if (user.DeletionScheduledFor != null)
                    return Results.Json(new { success = false, pendingDeletion = true, userId = user.Id, scheduledFor = user.DeletionScheduledFor }, statusCode: 403);
                return Results.Ok(new { success = true, userId = user.Id, user });
            }
        });

        app.MapPost("/api/users/verification/email", (EmailTo req) => SendCode(store, "email", req.Email));
        app.MapPost("/api/users/verification/sms", (SmsTo req) => SendCode(store, "sms", req.Phone));

        app.MapPost("/api/users/verification/verify", (EmailCode req) =>
        {
            lock (store) return Results.Ok(IsLastCode(store, req.Email, req.Code));
        });

        // Only with the last code sent to this identifier, which it uses up.
        app.MapPost("/api/users/reset-password", (Reset req) =>
        {
            lock (store)
            {
                var user = store.FindByEmailOrPhone(req.Identifier, req.Identifier);
                if (user == null || string.IsNullOrWhiteSpace(req.Password)) return Results.BadRequest();
                if (!IsLastCode(store, req.Identifier, req.Code)) return Results.StatusCode(StatusCodes.Status403Forbidden);
                store.Codes.Remove(Store.CodeKey(req.Identifier));
                user.Password = req.Password;
                return Results.Ok();
            }
        });

        app.MapPost("/api/users/{userId:int}/deletion/request", (int userId, PasswordRequest req) =>
        {
            lock (store)
            {
                var user = store.FindUser(userId);
                if (user == null) return Results.Json(new { success = false, reason = "Account not found." }, statusCode: 404);
                if (user.Password != req.Password) return Results.Json(new { success = false, reason = "Incorrect password." }, statusCode: 401);
                var code = Random.Shared.Next(100000, 1000000).ToString();
                store.DeletionCodes[userId] = code;
                store.Send("email", user.Email, $"Your account deletion code is {code}");
                return Results.Ok(new { success = true, email = user.Email });
            }
        });

        app.MapPost("/api/users/{userId:int}/deletion/confirm", (int userId, CodeRequest req) =>
        {
            lock (store)
            {
                var user = store.FindUser(userId);
                if (user == null || !store.DeletionCodes.TryGetValue(userId, out var code) || code != req.Code)
                    return Results.Json(new { success = false, reason = "That code is not right. Check your email and try again." }, statusCode: 400);
                store.DeletionCodes.Remove(userId);
                user.DeletionScheduledFor = DateTime.UtcNow.Date.AddDays(90);
                user.DeletionStatus = "pending";
                return Results.Ok(new { success = true, scheduledFor = user.DeletionScheduledFor });
            }
        });

        app.MapPost("/api/users/{userId:int}/restore", (int userId) =>
        {
            lock (store)
            {
                var user = store.FindUser(userId);
                if (user?.DeletionScheduledFor == null) return Results.NotFound();
                user.DeletionScheduledFor = null;
                user.DeletionStatus = null;
                return Results.Ok();
            }
        });

        app.MapGet("/outbox", () =>
        {
            var text = new StringBuilder();
            lock (store)
                foreach (var m in store.Outbox) text.AppendLine($"{m.At:yyyy-MM-dd HH:mm:ss} {m.Channel} to {m.To}: {m.Text}");
            return Results.Text(text.ToString());
        });
    }

    /// <summary>Whether the code is the last one sent to this email or phone; the caller holds the lock.</summary>
    private static bool IsLastCode(Store store, string to, string? code)
        => store.Codes.TryGetValue(Store.CodeKey(to), out var sent) && sent == code?.Trim();

    private static IResult SendCode(Store store, string channel, string to)
    {
        if (string.IsNullOrWhiteSpace(to)) return Results.BadRequest();
        var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
        lock (store)
        {
            store.Codes[Store.CodeKey(to)] = code;
            store.Send(channel, to, $"Your LORNEZA verification code is {code}");
        }
        return Results.Ok();
    }
}
