/*
 * Row model for a contacts or chat list, wrapping a Users record with its last-message preview,
 * unread count and chat-request state. Identity fields such as Name, Id and IsOnline are read
 * straight from Contact and tolerate a null Contact. The avatar colours and initial are derived
 * from the name. Setters notify on every assignment and also announce the computed properties that
 * depend on them, such as TimeDisplay or HasUnread.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LORNEZA.Data;

namespace LORNEZA.Models
{
    public class ContactWithPreview : INotifyPropertyChanged
    {
        public Users Contact { get; set; } = new Users();

        // Avatar gradient — 8-colour palette indexed by the first character code of the name, modulo 8.
        private static readonly (string A, string B)[] Palette =
        [
            ("#A855F7", "#EC4899"),  // 0  violet → fuchsia
            ("#06B6D4", "#38BDF8"),  // 1  cyan → sky
            ("#F59E0B", "#F97316"),  // 2  amber → orange
            ("#10B981", "#06B6D4"),  // 3  emerald → cyan
            ("#6366F1", "#A855F7"),  // 4  indigo → violet
            ("#F43F5E", "#F97316"),  // 5  rose → orange
            ("#8B5CF6", "#06B6D4"),  // 6  violet → cyan
            ("#EC4899", "#F43F5E"),  // 7  fuchsia → rose
        ];

        /// <summary>
        /// The slot is the first character's code modulo 8. For "Alice", 'A' is 65, which gives
        /// slot 1 (cyan to sky). An empty name falls back to slot 0's pair. An index of 0 picks the
        /// start colour; any other index picks the end colour.
        /// </summary>
        private static string GetPaletteColor(string name, int index)
        {
            if (string.IsNullOrEmpty(name))
                return index == 0 ? "#A855F7" : "#EC4899";
            int slot = (Math.Abs((int)name[0])) % Palette.Length;
            return index == 0 ? Palette[slot].A : Palette[slot].B;
        }

        // Gradient colours for the avatar template
        public string AvatarGradientStart => GetPaletteColor(Contact?.Name ?? Contact?.FullName ?? string.Empty, 0);
        public string AvatarGradientEnd   => GetPaletteColor(Contact?.Name ?? Contact?.FullName ?? string.Empty, 1);

        private string _lastMessage;
        public string LastMessage
        {
            get => _lastMessage;
            set { _lastMessage = value; OnPropertyChanged(nameof(LastMessage)); }
        }

        private DateTime? _lastMessageTime;
        public DateTime? LastMessageTime
        {
            get => _lastMessageTime;
            set
            {
                _lastMessageTime = value;
                OnPropertyChanged(nameof(LastMessageTime));
                OnPropertyChanged(nameof(TimeDisplay));
            }
        }

        public string TimeDisplay
        {
            // Works in local time. Today shows the clock time and the previous day shows
            // "Yesterday". The five days before that show the weekday abbreviation, and older
            // dates show day/month. A date later than today also passes the weekday test.
            get
            {
                if (!_lastMessageTime.HasValue)
                    return string.Empty;

                var local = _lastMessageTime.Value.ToLocalTime();
                var today = DateTime.Today;

                if (local.Date == today)
                    return local.ToString("HH:mm");
                if (local.Date == today.AddDays(-1))
                    return "Yesterday";
                if (local.Date >= today.AddDays(-6))
                    return local.ToString("ddd");

                return local.ToString("dd/MM");
            }
        }

        private int _unreadCount;
        public int UnreadCount
        {
            get => _unreadCount;
            set
            {
                _unreadCount = value;
                OnPropertyChanged(nameof(UnreadCount));
                OnPropertyChanged(nameof(HasUnread));
            }
        }

        public bool HasUnread => _unreadCount > 0;

        public bool IsOnline => Contact?.IsLoggedIn ?? false;

        public string Name    => Contact?.Name;
        public string Surname => Contact?.Surname;

        // FullName proxies Users.FullName so that changes are reflected in the display.
        public string FullName
        {
            get => Contact?.FullName;
            // The notification is raised even when Contact is null and nothing was stored.
            set { if (Contact != null) Contact.FullName = value; OnPropertyChanged(nameof(FullName)); }
        }

        public int Id              => Contact?.Id ?? 0;
        public string ProfilePicture => Contact?.ProfilePicture;

        /// <summary>The user can tap this row to view or accept pending chat requests.</summary>
        private bool _isChatRequestsRow;
        public bool IsChatRequestsRow
        {
            get => _isChatRequestsRow;
            set { _isChatRequestsRow = value; OnPropertyChanged(nameof(IsChatRequestsRow)); }
        }

        private int _pendingRequestCount;
        public int PendingRequestCount
        {
            get => _pendingRequestCount;
            set
            {
                _pendingRequestCount = value;
                OnPropertyChanged(nameof(PendingRequestCount));
                OnPropertyChanged(nameof(HasPendingRequests));
                OnPropertyChanged(nameof(PendingRequestLabel));
            }
        }

        public bool   HasPendingRequests => _pendingRequestCount > 0;
        /// <summary>
        /// Example: a count of 3 gives "3 new". At 0 the label still reads "0 new", while
        /// HasPendingRequests is false.
        /// </summary>
        public string PendingRequestLabel => $"{_pendingRequestCount} new";

        public string AvatarInitial
        {
            get
            {
                var name = Contact?.Name ?? Contact?.FullName ?? "?";
                // An empty Name is not null, so it does not fall through to FullName and yields
                // "?".
                return name.Length > 0 ? name[0].ToString().ToUpper() : "?";
            }
        }

        public string OnlineColor => IsOnline ? "#34D399" : "#3B2D6E";

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
