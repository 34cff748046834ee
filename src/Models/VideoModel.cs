using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LORNEZA.Models
{
    /// <summary>
    /// One video with its uploader, location, caption styling and like state. The members that
    /// change while the video is shown raise change notifications.
    /// </summary>
    public class VideoModel : INotifyPropertyChanged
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

        public string UploadedBy { get; set; } = string.Empty;
        public int UsersId { get; set; }
        public string UserFirstName { get; set; } = string.Empty;
        public string UserLastName { get; set; } = string.Empty;
        public string ProfilePicturePath { get; set; } = string.Empty;
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>Upload time as "yyyy-MM-dd HH:mm:ss"; a new model takes the current UTC time.</summary>
        public string UploadedAtString { get; set; } = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

        private int _likesCount;
        public int LikesCount { get => _likesCount; set => SetField(ref _likesCount, value); }

        private int _commentsCount;
        public int CommentsCount { get => _commentsCount; set => SetField(ref _commentsCount, value); }

        private bool _isLiked;
        public bool IsLiked { get => _isLiked; set => SetField(ref _isLiked, value); }

        private bool _isPlaying;
        public bool IsPlaying { get => _isPlaying; set => SetField(ref _isPlaying, value); }

        private bool _hasError;
        public bool HasError { get => _hasError; set => SetField(ref _hasError, value); }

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

        private void SetField<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(name);
        }
    }
}
