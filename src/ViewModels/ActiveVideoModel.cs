using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Maui.Views;

namespace LORNEZA.ViewModels
{
    /// <summary>
    /// The page's player as the seek bar and time label show it: SeekPosition is the fraction
    /// played (0 to 1). While the person drags the seek bar the player's position is not followed.
    /// </summary>
    public class ActiveVideoModel : INotifyPropertyChanged
    {
        public MediaElement? Player { get; set; }

        public bool IsSeeking { get; set; }

        private double _seekPosition;
        public double SeekPosition
        {
            get => _seekPosition;
            set { if (_seekPosition != value) { _seekPosition = value; OnPropertyChanged(); } }
        }

        private string _timeLabel = "0:00 / 0:00";
        public string TimeLabel
        {
            get => _timeLabel;
            set { if (_timeLabel != value) { _timeLabel = value; OnPropertyChanged(); } }
        }

        /// <summary>Reads the player's position into SeekPosition and TimeLabel.</summary>
        public void Follow()
        {
            if (Player == null || IsSeeking) return;
            var duration = Player.Duration;
            var position = Player.Position;
            SeekPosition = duration > TimeSpan.Zero ? Math.Clamp(position / duration, 0, 1) : 0;
            TimeLabel = $"{position:m\\:ss} / {duration:m\\:ss}";
        }

        private bool _following;

        /// <summary>Follows the player four times a second until StopFollowing.</summary>
        public void StartFollowing(IDispatcher dispatcher)
        {
            if (_following) return;
            _following = true;
            dispatcher.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                Follow();
                return _following;
            });
        }

        public void StopFollowing() => _following = false;

        /// <summary>Moves the player to SeekPosition, where the person let go of the seek bar.</summary>
        public async Task SeekAsync()
        {
            if (Player != null)
                await Player.SeekTo(Player.Duration * SeekPosition);
            IsSeeking = false;
            Follow();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = "")
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
