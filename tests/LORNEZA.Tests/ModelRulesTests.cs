/*
 * Unit tests for pure model and helper rules, with no stub device or server involved. They cover
 * phone number formatting, chat message status and voice note values, contact row display values,
 * comment age text, record step state, and user display fields. The constructor pins the current
 * culture to invariant so formatted times, weekdays and numbers compare the same on any machine.
 */
using System.ComponentModel;
using System.Globalization;
using LORNEZA.Helpers;
using LORNEZA.Models;
using Xunit;

namespace LORNEZA.Tests;

public class ModelRulesTests
{
    public ModelRulesTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

    [Fact]
    public void South_african_numbers_are_formatted_and_validated()
    {
        // Local, spaced international and bare nine-digit forms all normalise to +27 followed by
        // nine digits; input that isn't a recognisable number comes back unchanged.
        Assert.Equal("+27821234567", SouthAfricanPhoneHelper.FormatToInternational("082 123 4567"));
        Assert.Equal("+27821234567", SouthAfricanPhoneHelper.FormatToInternational("+27 82-123 4567"));
        Assert.Equal("+27821234567", SouthAfricanPhoneHelper.FormatToInternational("821234567"));
        Assert.Equal("12-34", SouthAfricanPhoneHelper.FormatToInternational("12-34"));

        Assert.True(SouthAfricanPhoneHelper.IsValidSouthAfricanNumber("0821234567"));
        // A valid number here has ten digits starting with 0. A number with prefix 06, an
        // eleven-digit number and blank input are all rejected.
        Assert.False(SouthAfricanPhoneHelper.IsValidSouthAfricanNumber("0621234567"));
        Assert.False(SouthAfricanPhoneHelper.IsValidSouthAfricanNumber("08212345678"));
        Assert.False(SouthAfricanPhoneHelper.IsValidSouthAfricanNumber(" "));

        // Converting back swaps +27 for 0; anything unrecognised comes back unchanged.
        Assert.Equal("0821234567", SouthAfricanPhoneHelper.GetLocalFormat("+27821234567"));
        Assert.Equal("abc", SouthAfricanPhoneHelper.GetLocalFormat("abc"));
    }

    [Fact]
    public void Chat_message_status_media_and_voice_rules()
    {
        var m = new ChatMessageModel();
        var raised = new List<string>();
        // Records every raised property name so the test can check that derived properties notify
        // too.
        m.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        // With no status set the tick is an empty circle. Delivered and Seen share the double tick
        // but differ in colour.
        Assert.Equal("○", m.StatusTick);
        m.Status = "Delivered";
        Assert.Equal(("✓✓", "#5C5178"), (m.StatusTick, m.StatusTickColor));
        m.Status = "Seen";
        Assert.Equal(("✓✓", "#38BDF8"), (m.StatusTick, m.StatusTickColor));
        // An unknown status falls back to the single tick.
        m.Status = "odd";
        Assert.Equal("✓", m.StatusTick);
        Assert.Contains(nameof(m.StatusTick), raised);

        m.MessageMediaType = MediaType.Text;
        Assert.False(m.HasMedia);
        m.MessageMediaType = MediaType.VoiceNote;
        Assert.True(m.HasMedia && m.IsVoiceNote && !m.IsImage);

        // 75 s formats as 1:15. Half progress is 37.5 s, shown as 0:37, so seconds are truncated.
        // Progress above 1 is clamped to 1.
        m.VoiceDurationSeconds = 75;
        m.PlaybackProgress = 0.5;
        Assert.Equal(("1:15", "0:37"), (m.VoiceDurationFormatted, m.CurrentTimeFormatted));
        m.PlaybackProgress = 3;
        Assert.Equal(1, m.PlaybackProgress);

        // Whitespace-only content counts as no content.
        m.Content = "  ";
        Assert.False(m.HasContent);

        var a = new ChatMessageModel { ChatMessageId = 42 };
        var b = new ChatMessageModel { ChatMessageId = 42 };
        // The waveform depends only on the message id: two messages with id 42 get the same 28
        // bars, each between 5 and 30.
        a.InitWaveform();
        b.InitWaveform();
        Assert.Equal(28, a.WaveformBars.Length);
        Assert.Equal(a.WaveformBars, b.WaveformBars);
        Assert.All(a.WaveformBars, bar => Assert.InRange(bar, 5, 30));
    }

    [Fact]
    public void Contact_row_avatar_time_and_request_rules()
    {
        // The initial is upper-cased, and an online contact gets the online colour. An empty name
        // gives "?", and a missing contact still yields a gradient colour without throwing.
        var row = new ContactWithPreview { Contact = new Users { Name = "anele", IsLoggedIn = true } };
        Assert.Equal(("#06B6D4", "#38BDF8"), (row.AvatarGradientStart, row.AvatarGradientEnd));
        Assert.Equal("A", row.AvatarInitial);
        Assert.Equal("#34D399", row.OnlineColor);
        Assert.Equal("?", new ContactWithPreview { Contact = new Users { Name = "" } }.AvatarInitial);
        Assert.Equal("#A855F7", new ContactWithPreview { Contact = null }.AvatarGradientStart);

        // With no last message time the display is empty.
        Assert.Equal(string.Empty, row.TimeDisplay);
        // Today shows HH:mm, one day back shows "Yesterday", three days back shows the short
        // weekday, and thirty days back shows day/month.
        var now = DateTime.Now;
        row.LastMessageTime = now;
        Assert.Equal(now.ToString("HH:mm"), row.TimeDisplay);
        row.LastMessageTime = now.AddDays(-1);
        Assert.Equal("Yesterday", row.TimeDisplay);
        row.LastMessageTime = now.AddDays(-3);
        Assert.Equal(now.AddDays(-3).ToString("ddd"), row.TimeDisplay);
        row.LastMessageTime = now.AddDays(-30);
        Assert.Equal(now.AddDays(-30).ToString("dd/MM"), row.TimeDisplay);

        // A negative unread count counts as none.
        row.UnreadCount = -1;
        Assert.False(row.HasUnread);
        row.PendingRequestCount = 3;
        Assert.True(row.HasPendingRequests);
        Assert.Equal("3 new", row.PendingRequestLabel);
    }

    [Fact]
    public void Comment_display_text_tells_its_age()
    {
        // 10 s old shows "just now", 5.5 min shows 5m, 90 min shows 1h, and three days shows 3d.
        // Each age is a whole unit, rounded down.
        var db = new CommentModelDb { Id = 1, UserName = "Lebo", Text = "nice", PostedAt = DateTime.Now.AddSeconds(-10) };
        var comment = new CommentModel(db);
        Assert.Equal("Lebo (just now): nice", comment.DisplayText);
        // DisplayText follows later changes to PostedAt, not just the value copied from the stored
        // comment.
        comment.PostedAt = DateTime.Now.AddMinutes(-5.5);
        Assert.Equal("Lebo (5m ago): nice", comment.DisplayText);
        comment.PostedAt = DateTime.Now.AddMinutes(-90);
        Assert.Equal("Lebo (1h ago): nice", comment.DisplayText);
        comment.PostedAt = DateTime.Now.AddDays(-3);
        Assert.Equal("Lebo (3d ago): nice", comment.DisplayText);
    }

    [Fact]
    public void Record_step_state_drives_icon_colour_and_spinner()
    {
        var step = new RecordStep();
        var raised = new List<string>();
        step.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        // A new step shows the dot icon with no spinner.
        Assert.Equal(("ic_dot.png", false), (step.Icon, step.IsSpinning));

        step.State = "running";
        Assert.Equal(("ic_spinner.png", true), (step.Icon, step.IsSpinning));
        // Setting State raises State first, then the three derived properties in this exact order;
        // the whole list is compared, so any extra or reordered notification fails.
        Assert.Equal(["State", "Icon", "IconColor", "IsSpinning"], raised);
        step.State = "done";
        Assert.Equal(("ic_check.png", Color.FromArgb("#A855F7")), (step.Icon, step.IconColor));
        // "Error" maps back to the dot icon.
        step.State = "Error";
        Assert.Equal("ic_dot.png", step.Icon);
    }

    [Fact]
    public void User_names_pictures_and_upload_time()
    {
        // FullName, when set, wins over Name; with nothing set the display name is empty.
        Assert.Equal("Thandi Nkosi", new Users { Name = "Thandi", Surname = "Nkosi" }.DisplayName);
        Assert.Equal("T N", new Users { FullName = "T N", Name = "x" }.DisplayName);
        Assert.Equal("", new Users().DisplayName);
        // A missing picture falls back to default_profile.png.
        Assert.Equal("default_profile.png", new Users().ProfileImagePath);
        Assert.Equal("me.png", new Users { ProfilePicture = "me.png" }.ProfileImagePath);

        var user = new Users { UploadedAt = new DateTime(2026, 3, 4, 5, 6, 7, 800) };
        // The string form drops milliseconds, and the value read back loses them too.
        Assert.Equal("2026-03-04 05:06:07", user.UploadedAtString);
        Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), user.UploadedAt);
        // An unparsable string sets UploadedAt to about the current UTC time.
        user.UploadedAtString = "not a date";
        Assert.True(DateTime.UtcNow - user.UploadedAt < TimeSpan.FromSeconds(5));
    }
}
