// Stand-in for LORNEZA's backend database: every record the server keeps, in memory.
using System.Text.Json.Serialization;

namespace Stubs.Server;

public class User
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Surname { get; set; } = "";
    public string FullName => (Name + " " + Surname).Trim();
    public string Email { get; set; } = "";
    public string PhoneNumber { get; set; } = "";
    [JsonIgnore] public string Password { get; set; } = "";
    public string ProfilePicture { get; set; } = "";
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    [JsonIgnore] public DateTime? LastSeen { get; set; }
    /// <summary>The address the user's last heartbeat came from; the nearby search finds its requester by it.</summary>
    [JsonIgnore] public string? LastIp { get; set; }
    [JsonIgnore] public bool IsLooking { get; set; }
    public bool IsSuspended { get; set; }
    public string? SuspendReason { get; set; }
    public DateTime? DeletionScheduledFor { get; set; }
    public string? DeletionStatus { get; set; }
    /// <summary>Online while a heartbeat came in the last two minutes (the app sends one a minute).</summary>
    public bool IsLoggedIn => LastSeen > DateTime.UtcNow.AddMinutes(-2);
}

public class Comment
{
    public int Id { get; set; }
    public int VideoId { get; set; }
    public int UserId { get; set; }
    public string? UserName { get; set; }
    public string ProfileImagePath { get; set; } = "";
    public string Text { get; set; } = "";
    public DateTime PostedAt { get; set; }
    public int? ParentCommentId { get; set; }
    [JsonIgnore] public HashSet<int> Likers { get; } = new();
    public int LikesCount => Likers.Count;
    public List<Comment> Replies { get; set; } = new();
}

public class Invite
{
    public int Id { get; set; }
    public int FromUserId { get; set; }
    public int ToUserId { get; set; }
    public bool Accepted { get; set; }
}

public class Video
{
    public int Id { get; set; }
    public int UsersId { get; set; }
    public string VideoUrl { get; set; } = "";
    public string ThumbnailUrl { get; set; } = "";
    public string Title { get; set; } = "";
    public string Caption { get; set; } = "";
    public string CaptionColor { get; set; } = "#FFFFFF";
    public string CaptionStyle { get; set; } = "plain";
    public double CaptionFontSize { get; set; } = 16;
    public double CaptionPositionX { get; set; } = 0.5;
    public double CaptionPositionY { get; set; } = 0.8;
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public DateTime UploadedAt { get; set; }
    public HashSet<int> Likers { get; } = new();
}

public record Block(int UserId, int BlockedUserId);

public record Report(int ReporterId, int ReportedUserId, int ChatId, string Reason, string? Notes);

public class Chat
{
    public int ChatId { get; set; }
    public int User1Id { get; set; }
    public int User2Id { get; set; }
    [JsonIgnore] public Dictionary<int, DateTime> HiddenAfter { get; } = new();
    public int Other(int userId) => userId == User1Id ? User2Id : User1Id;
}

public class Message
{
    public int ChatMessageId { get; set; }
    public int ChatId { get; set; }
    public int FromUserId { get; set; }
    public int ToUserId { get; set; }
    public string? Content { get; set; }
    public DateTime Timestamp { get; set; }
    public string? ClientMessageId { get; set; }
    public string Status { get; set; } = "Sent";
    public int MessageMediaType { get; set; }
    public string? MediaFilePath { get; set; }
    public string? FileName { get; set; }
    public int VoiceDurationSeconds { get; set; }
    public int? ReplyToMessageId { get; set; }
    public DateTime? HiddenForUser1After { get; set; }
    public DateTime? HiddenForUser2After { get; set; }
}

public record MediaFile(string ContentType, byte[] Data);

/// <summary>A message the server "sent" by email or SMS.</summary>
public record OutboxMessage(DateTime At, string Channel, string To, string Text);

public class Store
{
    private int _nextId;

    public List<User> Users { get; } = new();
    public List<Video> Videos { get; } = new();
    public List<Comment> Comments { get; } = new();
    public List<Invite> Invites { get; } = new();
    public List<Block> Blocks { get; } = new();
    public List<Report> Reports { get; } = new();
    public List<Chat> Chats { get; } = new();
    public List<Message> Messages { get; } = new();
    /// <summary>Uploaded files by key; a key is issued by a presign before its upload.</summary>
    public Dictionary<string, MediaFile?> Media { get; } = new();

    public List<OutboxMessage> Outbox { get; } = new();
    /// <summary>The last code sent to each email or phone (by CodeKey), and each user's pending deletion code.</summary>
    public Dictionary<string, string> Codes { get; } = new();
    public Dictionary<int, string> DeletionCodes { get; } = new();

    /// <summary>Tools each address last sent to the nearby-search server.</summary>
    public Dictionary<string, List<string>> Tools { get; } = new();
    public List<(string MyId, string OpponentId)> Kicks { get; } = new();

    public int NextId() => Interlocked.Increment(ref _nextId);

    public User? FindUser(int id) => Users.FirstOrDefault(u => u.Id == id);

    public User AddUser(string name, string surname, string email, string phone, string password)
    {
        var user = new User { Id = NextId(), Name = name, Surname = surname, Email = email, PhoneNumber = phone, Password = password };
        Users.Add(user);
        return user;
    }

    /// <summary>Compares phone numbers by digits, a leading 0 read as South Africa's 27.</summary>
    public static string PhoneKey(string? phone)
    {
        var digits = new string((phone ?? "").Where(char.IsDigit).ToArray());
        return digits.StartsWith('0') ? "27" + digits[1..] : digits;
    }

    /// <summary>Emails by their lower case, phone numbers by PhoneKey.</summary>
    public static string CodeKey(string identifier) => identifier.Contains('@') ? identifier.Trim().ToLowerInvariant() : PhoneKey(identifier);

    public void Send(string channel, string to, string text) => Outbox.Add(new OutboxMessage(DateTime.UtcNow, channel, to, text));

    public User? FindByEmailOrPhone(string? email, string? phone)
        => Users.FirstOrDefault(u => (!string.IsNullOrWhiteSpace(email) && string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase))
            || (PhoneKey(phone).Length > 0 && PhoneKey(u.PhoneNumber) == PhoneKey(phone)));

    public bool Blocked(int userId, int otherId) => Blocks.Contains(new Block(userId, otherId));

    public bool AreContacts(int a, int b) => Invites.Any(i => i.Accepted &&
        ((i.FromUserId == a && i.ToUserId == b) || (i.FromUserId == b && i.ToUserId == a)));

    public Chat ChatBetween(int a, int b)
    {
        var chat = Chats.FirstOrDefault(c => (c.User1Id == a && c.User2Id == b) || (c.User1Id == b && c.User2Id == a));
        if (chat == null)
        {
            chat = new Chat { ChatId = NextId(), User1Id = a, User2Id = b };
            Chats.Add(chat);
        }
        return chat;
    }
}
