// Stand-in for the backend's chat API: invites, contacts, blocks, reports, chats and their messages.
namespace Stubs.Server;

public static class ChatsApi
{
    public record InviteRequest(int FromUserId, int ToUserId);
    public record BlockRequest(int UserId, int BlockedUserId);
    public record BetweenRequest(int User1Id, int User2Id);

    public static void MapChats(this WebApplication app, Store store)
    {
        // ---------- invites ----------
        app.MapGet("/api/chats/invites/pending/{userId:int}", (int userId) =>
        {
            lock (store)
                return Results.Ok(store.Invites.Where(i => i.ToUserId == userId && !i.Accepted)
                    .Select(i => new { i.Id, i.FromUserId, FromUserName = store.FindUser(i.FromUserId)?.FullName }).ToList());
        });

        app.MapPost("/api/chats/invites", (InviteRequest req) =>
        {
            lock (store) return SendInvite(store, req.FromUserId, req.ToUserId);
        });

        app.MapPost("/api/chats/invites/{inviteId:int}/accept", (int inviteId, int userId) =>
        {
            lock (store)
            {
                var invite = store.Invites.FirstOrDefault(i => i.Id == inviteId && !i.Accepted && i.ToUserId == userId);
                if (invite == null) return Results.NotFound();
                invite.Accepted = true;
                return Results.Ok(store.ChatBetween(invite.FromUserId, invite.ToUserId));
            }
        });

        app.MapPost("/api/chats/invites/{inviteId:int}/decline", (int inviteId) =>
        {
            lock (store)
                return store.Invites.RemoveAll(i => i.Id == inviteId && !i.Accepted) > 0 ? Results.Ok() : Results.NotFound();
        });

        app.MapDelete("/api/chats/invites", (int loggedInUserId, int contactId) =>
        {
            lock (store)
                return RemoveInvites(store, loggedInUserId, contactId, acceptedOnly: false) > 0 ? Results.Ok() : Results.NotFound();
        });

        // ---------- contacts, blocks, reports ----------
        app.MapGet("/api/chats/contacts/{userId:int}", (int userId) =>
        {
            lock (store)
                return Results.Ok(store.Users.Where(u => u.Id != userId && store.AreContacts(userId, u.Id) && !store.Blocked(userId, u.Id)).ToList());
        });

        app.MapDelete("/api/chats/contacts", (int userId, int contactId) =>
        {
            lock (store)
                return RemoveInvites(store, userId, contactId, acceptedOnly: true) > 0 ? Results.Ok() : Results.NotFound();
        });

        app.MapPost("/api/chats/block", (BlockRequest req) =>
        {
            lock (store) return AddBlock(store, req.UserId, req.BlockedUserId);
        });

        app.MapGet("/api/chats/blocked/{userId:int}", (int userId) =>
        {
            lock (store) return Results.Ok(store.Users.Where(u => store.Blocked(userId, u.Id)).ToList());
        });

        app.MapDelete("/api/chats/block", (int userId, int blockedUserId) =>
        {
            lock (store)
                return store.Blocks.Remove(new Block(userId, blockedUserId)) ? Results.Ok() : Results.NotFound();
        });

        app.MapPost("/api/chats/report", (Report report) =>
        {
            lock (store)
            {
                if (store.FindUser(report.ReporterId) == null || store.FindUser(report.ReportedUserId) == null
                    || string.IsNullOrWhiteSpace(report.Reason))
                    return Results.BadRequest();
                store.Reports.Add(report);
                return Results.Ok();
            }
        });

        // ---------- chats ----------
        app.MapGet("/api/chats/for-user/{userId:int}", (int userId) =>
        {
            lock (store)
                return Results.Ok(store.Chats.Where(c => (c.User1Id == userId || c.User2Id == userId)
                    && (!c.HiddenAfter.TryGetValue(userId, out var hidden) || store.Messages.Any(m => m.ChatId == c.ChatId && m.Timestamp > hidden))).ToList());
        });

        app.MapPost("/api/chats/between", (BetweenRequest req) =>
        {
            lock (store)
            {
                if (req.User1Id == req.User2Id || store.FindUser(req.User1Id) == null || store.FindUser(req.User2Id) == null)
                    return Results.BadRequest();
                return Results.Ok(store.ChatBetween(req.User1Id, req.User2Id));
            }
        });

        app.MapGet("/api/chats/{chatId:int}/last-message", (int chatId) =>
        {
            lock (store)
            {
                var last = store.Messages.Where(m => m.ChatId == chatId).OrderBy(m => m.Timestamp).LastOrDefault();
                return last == null ? Results.Text("null", "application/json") : Results.Ok(last);
            }
        });

        app.MapGet("/api/chats/{chatId:int}/unread-count", (int chatId, int userId) =>
        {
            lock (store) return Results.Ok(store.Messages.Count(m => m.ChatId == chatId && m.ToUserId == userId && m.Status != "Seen"));
        });

        app.MapDelete("/api/chats/{chatId:int}", (int chatId) =>
        {
            lock (store)
            {
                store.Messages.RemoveAll(m => m.ChatId == chatId);
                return store.Chats.RemoveAll(c => c.ChatId == chatId) > 0 ? Results.Ok() : Results.NotFound();
            }
        });

        app.MapDelete("/api/chats/{chatId:int}/messages", (int chatId) =>
        {
            lock (store) return Results.Ok(store.Messages.RemoveAll(m => m.ChatId == chatId));
        });

        app.MapDelete("/api/chats/messages/between", (int user1Id, int user2Id) =>
        {
            lock (store)
                return Results.Ok(store.Messages.RemoveAll(m =>
                    (m.FromUserId == user1Id && m.ToUserId == user2Id) || (m.FromUserId == user2Id && m.ToUserId == user1Id)));
        });

        app.MapMethods("/api/chats/{chatId:int}/hide", ["PATCH"], (int chatId, int userId) =>
        {
            lock (store)
            {
                var chat = store.Chats.FirstOrDefault(c => c.ChatId == chatId && (c.User1Id == userId || c.User2Id == userId));
                if (chat == null) return Results.NotFound();
                chat.HiddenAfter[userId] = DateTime.UtcNow;
                return Results.Ok();
            }
        });

        // ---------- messages ----------
        // user1Id is the reader: messages hidden for them are left out, and those sent to them are now seen.
        app.MapGet("/api/chats/{chatId:int}/messages", (int chatId, int user1Id, int user2Id) =>
        {
            lock (store)
            {
                var chat = store.Chats.FirstOrDefault(c => c.ChatId == chatId);
                if (chat == null) return Results.NotFound();
                DateTime? hidden = chat.HiddenAfter.TryGetValue(user1Id, out var h) ? h : null;
                var list = store.Messages.Where(m => m.ChatId == chatId && (hidden == null || m.Timestamp > hidden))
                    .OrderBy(m => m.Timestamp).ToList();
                foreach (var m in list)
                {
                    if (m.ToUserId == user1Id) m.Status = "Seen";
                    m.HiddenForUser1After = chat.HiddenAfter.TryGetValue(chat.User1Id, out var h1) ? h1 : null;
                    m.HiddenForUser2After = chat.HiddenAfter.TryGetValue(chat.User2Id, out var h2) ? h2 : null;
                }
                return Results.Ok(list);
            }
        });

        app.MapPost("/api/chats/{chatId:int}/messages", (int chatId, Message message) =>
        {
            lock (store)
            {
                var chat = store.Chats.FirstOrDefault(c => c.ChatId == chatId);
                if (chat == null) return Results.NotFound();
                if (chat.Other(message.FromUserId) != message.ToUserId || message.FromUserId == message.ToUserId)
                    return Results.BadRequest("Sender and receiver are not the chat's users.");
                if (store.Blocked(message.ToUserId, message.FromUserId))
                    return Results.StatusCode(StatusCodes.Status403Forbidden);
                message.ChatMessageId = store.NextId();
                message.ChatId = chatId;
                message.Timestamp = DateTime.UtcNow;
                message.Status = "Sent";
                store.Messages.Add(message);
                return Results.Ok(message);
            }
        });
    }

    public static IResult SendInvite(Store store, int fromUserId, int toUserId)
    {
        if (fromUserId == toUserId || store.FindUser(fromUserId) == null || store.FindUser(toUserId) == null)
            return Results.BadRequest();
        if (store.Blocked(toUserId, fromUserId) || store.Blocked(fromUserId, toUserId))
            return Results.StatusCode(StatusCodes.Status403Forbidden);
        if (store.Invites.Any(i => (i.FromUserId == fromUserId && i.ToUserId == toUserId) || (i.FromUserId == toUserId && i.ToUserId == fromUserId)))
            return Results.Conflict();
        var invite = new Invite { Id = store.NextId(), FromUserId = fromUserId, ToUserId = toUserId };
        store.Invites.Add(invite);
        return Results.Ok(invite);
    }

    public static IResult AddBlock(Store store, int userId, int blockedUserId)
    {
        if (userId == blockedUserId || store.FindUser(userId) == null || store.FindUser(blockedUserId) == null)
            return Results.BadRequest();
        if (!store.Blocked(userId, blockedUserId)) store.Blocks.Add(new Block(userId, blockedUserId));
        return Results.Ok();
    }

    private static int RemoveInvites(Store store, int a, int b, bool acceptedOnly)
        => store.Invites.RemoveAll(i => (!acceptedOnly || i.Accepted) &&
            ((i.FromUserId == a && i.ToUserId == b) || (i.FromUserId == b && i.ToUserId == a)));
}
