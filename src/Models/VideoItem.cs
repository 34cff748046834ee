using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LORNEZA.Models
{
    /// <summary>
    /// One video with its uploader, location, caption styling and like state, and what a feed item
    /// shows of it. The members that change while the video is shown raise change notifications.
    /// VideoModel names the same video for the services and the cache.
    /// </summary>
    public class VideoItem : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string VideoUrl { get; set; } = string.Empty;
        public string ThumbnailUrl { get; set; } = string.Empty;
        public string FilePath { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;

        // Caption styling, as CaptionConfig describes it.
        public string CaptionColor { get; set; } = "#FFFFFF";
        public string CaptionStyle { get; set; } = "plain";
        public double CaptionFontSize { get; set; } = 16;
        public double CaptionPositionX { get; set; } = 0.5;
        public double CaptionPositionY { get; set; } = 0.8;

        /// <summary>Placed at the caption's position, sized to its text.</summary>
        public Rect CaptionLayoutBounds => new(CaptionPositionX, CaptionPositionY, -1, -1);

        public Color CaptionTextColor => Color.TryParse(CaptionColor, out var color) ? color : Colors.White;

        /// <summary>"bold" sets the caption on a dark box; the other styles leave it on the video.</summary>
        public Color CaptionBackgroundColor => CaptionStyle == "bold" ? Color.FromArgb("#99000000") : Colors.Transparent;

        /// <summary>"outline" draws a border in the caption's colour.</summary>
        public Brush CaptionBorderColor => CaptionStyle == "outline" ? new SolidColorBrush(CaptionTextColor) : Brush.Transparent;

        public double CaptionBorderThickness => CaptionStyle == "outline" ? 2 : 0;

        public Shadow? CaptionShadow => CaptionStyle == "shadow"
            ? new Shadow { Brush = Brush.Black, Offset = new Point(2, 2), Radius = 6, Opacity = 0.9f }
            : null;

        public string UploadedBy { get; set; } = string.Empty;
        public int UsersId { get; set; }
        public string UserFirstName { get; set; } = string.Empty;
        public string UserLastName { get; set; } = string.Empty;
        public string ProfilePicturePath { get; set; } = string.Empty;
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>0,0 is taken as "no location recorded".</summary>
        public bool IsLocationAvailable => Latitude != 0 || Longitude != 0;

        public Location LocationCoordinate => new(Latitude, Longitude);

        /// <summary>Upload time as "yyyy-MM-dd HH:mm:ss" in UTC; a new model takes the current time.</summary>
        public string UploadedAtString { get; set; } = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

        private DateTime UploadedAtLocal => DateTime.TryParse(UploadedAtString, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal, out var at) ? at : DateTime.Now;

        public string UploadedDate => UploadedAtLocal.ToString("d MMM yyyy");

        public string UploadedTime => UploadedAtLocal.ToString("HH:mm");

        private string _pageTitle = "DISCOVER";
        public string PageTitle { get => _pageTitle; set => SetField(ref _pageTitle, value); }

        private int _likesCount;
        public int LikesCount { get => _likesCount; set => SetField(ref _likesCount, value); }

        private int _commentsCount;
        public int CommentsCount { get => _commentsCount; set => SetField(ref _commentsCount, value); }

        private bool _isLiked;
        public bool IsLiked
        {
            get => _isLiked;
            set
            {
                SetField(ref _isLiked, value);
                OnPropertyChanged(nameof(LikeIcon));
            }
        }

        public string LikeIcon => IsLiked ? "ic_heart_filled.png" : "ic_heart.png";

        private bool _isPlaying;
        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                SetField(ref _isPlaying, value);
                OnPropertyChanged(nameof(PlayPauseIcon));
            }
        }

        public string PlayPauseIcon => IsPlaying ? "ic_pause.png" : "ic_play.png";

        /// <summary>The pause badge over the video the person paused.</summary>
        private bool _isPauseIconVisible;
        public bool IsPauseIconVisible { get => _isPauseIconVisible; set => SetField(ref _isPauseIconVisible, value); }

        private bool _hasError;
        public bool HasError { get => _hasError; set => SetField(ref _hasError, value); }

        private string _errorMessage = string.Empty;
        public string ErrorMessage { get => _errorMessage; set => SetField(ref _errorMessage, value); }

        private bool _isLoading;
        public bool IsLoading { get => _isLoading; set => SetField(ref _isLoading, value); }

        private Color _likeColor = Colors.White;
        public Color LikeColor { get => _likeColor; set => SetField(ref _likeColor, value); }

        private string _likeEmoji = "🤍";
        public string LikeEmoji { get => _likeEmoji; set => SetField(ref _likeEmoji, value); }

        private ImageSource _profilePicture = "default_profile.png";
        public ImageSource ProfilePicture { get => _profilePicture; private set => SetField(ref _profilePicture, value); }

        /// <summary>
        /// A null or blank path shows the default picture; a URL or file path shows that image.
        /// </summary>
        public void SetProfilePicture(string? path)
        {
            ProfilePicturePath = path ?? string.Empty;
            ProfilePicture = string.IsNullOrWhiteSpace(path) ? "default_profile.png" : path;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        protected void SetField<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(name);
        }
    }

    /// <summary>The same video, under the name My Videos uses.</summary>
    public class VideolistItem : VideoItem
    {
        /// <summary>What to play: the local file while it is there, else the video's URL.</summary>
        public string VideoPath => !string.IsNullOrEmpty(FilePath) && File.Exists(FilePath) ? FilePath : VideoUrl;
    }

    /// <summary>The same video, under the name the services and the cache use.</summary>
    public class VideoModel : VideolistItem
    {
    }
}
