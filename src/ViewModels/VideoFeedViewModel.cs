using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using LORNEZA.Helpers;
using LORNEZA.Models;
using LORNEZA.Services;

namespace LORNEZA.ViewModels
{
    /// <summary>
    /// What every list of videos shares: the current video and player state, the in-page alert, the
    /// upload bar and the item commands. Likes, comment counts and new uploads reach every open list
    /// through VideoEventBus.
    /// </summary>
    public abstract class VideoFeedViewModel : INotifyPropertyChanged
    {
        protected ApiVideosService Videos { get; set; } = ServiceHelper.GetService<ApiVideosService>();
        protected readonly VideoCacheService Cache = ServiceHelper.GetService<VideoCacheService>();

        protected VideoFeedViewModel()
        {
            TogglePlayCommand = new Command<VideoItem>(TogglePlay);
            LikeCommand = new Command<VideoItem>(async video => await ToggleLikeAsync(video));
            OpenMapCommand = new Command<Location>(async location => await Map.Default.OpenAsync(location, new MapLaunchOptions()));
            ProfileTappedCommand = new Command<VideoItem>(async video => await OpenProfileAsync(video));
            CommentCommand = new Command<VideoItem>(async video => await Application.Current!.MainPage!.Navigation.PushAsync(new VideoPage(video)));
            RecordVideoCommand = new Command(async () => await RecordAsync());
            VideoEventBus.LikeChanged += OnLikeChanged;
            VideoEventBus.CommentCountChanged += OnCommentCountChanged;
            VideoEventBus.NewVideoUploaded += OnNewVideoUploaded;
        }

        /// <summary>
        /// Plays on the page's player, follows it while the page is shown, and stops following the
        /// event bus once the page is closed.
        /// </summary>
        public void AttachTo(Page page, CommunityToolkit.Maui.Views.MediaElement player)
        {
            ActiveVideoModel.Player = player;
            page.Appearing += (s, e) => ActiveVideoModel.StartFollowing(page.Dispatcher);
            page.Disappearing += (s, e) => ActiveVideoModel.StopFollowing();
            page.ParentChanged += (s, e) => { if (page.Parent == null) Detach(); };
        }

        /// <summary>Stops following the event bus, once the page showing this list is closed.</summary>
        public void Detach()
        {
            VideoEventBus.LikeChanged -= OnLikeChanged;
            VideoEventBus.CommentCountChanged -= OnCommentCountChanged;
            VideoEventBus.NewVideoUploaded -= OnNewVideoUploaded;
        }

        protected static int LoggedInUserId => Preferences.Get("LoggedInUsersId", 0);

        /// <summary>The videos this list holds, shown or not.</summary>
        protected abstract IEnumerable<VideoItem> Items { get; }

        /// <summary>Cached rows as videos, newest upload first (the cache keeps no order of its own).</summary>
        protected static IEnumerable<VideoModel> NewestFirst(IEnumerable<VideoCacheService.CachedVideo> rows)
            => rows.Select(VideoCacheService.ToVideoModel).OrderByDescending(v => v.UploadedAtString).ThenByDescending(v => v.Id);

        /// <summary>Videos from the server, their uploaders' pictures set.</summary>
        protected static List<VideoModel> WithPictures(List<VideoModel> videos)
        {
            foreach (var video in videos) video.SetProfilePicture(video.ProfilePicturePath);
            return videos;
        }

        /// <summary>Loads the list again, as after the user uploaded a video.</summary>
        protected abstract Task ReloadAsync();

        private VideoItem? _currentVideo;
        /// <summary>The video on screen; it plays, the one before stops.</summary>
        public VideoItem? CurrentVideo
        {
            get => _currentVideo;
            set
            {
                if (_currentVideo == value) return;
                if (_currentVideo != null) (_currentVideo.IsPlaying, _currentVideo.IsPauseIconVisible) = (false, false);
                _currentVideo = value;
                if (value != null) value.IsPlaying = true;
                OnPropertyChanged();
            }
        }

        public ActiveVideoModel ActiveVideoModel { get; } = new();

        public ICommand TogglePlayCommand { get; }
        public ICommand LikeCommand { get; }
        public ICommand OpenMapCommand { get; }
        public ICommand ProfileTappedCommand { get; }
        public ICommand CommentCommand { get; }
        public ICommand RecordVideoCommand { get; }

        // ---------- in-page alert ----------

        private TaskCompletionSource<bool>? _alert;

        private bool _isAlertVisible;
        public bool IsAlertVisible { get => _isAlertVisible; set => Set(ref _isAlertVisible, value); }

        private string _alertTitle = string.Empty;
        public string AlertTitle { get => _alertTitle; private set => Set(ref _alertTitle, value); }

        private string _alertMessage = string.Empty;
        public string AlertMessage { get => _alertMessage; private set => Set(ref _alertMessage, value); }

        public string AlertOkText { get; } = "OK";
        public string AlertCancelText { get; } = "Cancel";

        private string _alertConfirmText = string.Empty;
        public string AlertConfirmText { get => _alertConfirmText; private set => Set(ref _alertConfirmText, value); }

        private bool _alertIsSingleButton = true;
        public bool AlertIsSingleButton { get => _alertIsSingleButton; private set => Set(ref _alertIsSingleButton, value); }

        /// <summary>Shows a message with one OK button; completes when it is dismissed.</summary>
        public Task ShowAlert(string title, string message) => Ask(title, message, null);

        /// <summary>Asks with Cancel and a confirm button; true when confirmed.</summary>
        protected Task<bool> Confirm(string title, string message, string confirmText) => Ask(title, message, confirmText);

        private Task<bool> Ask(string title, string message, string? confirmText)
        {
            _alert?.TrySetResult(false);
            _alert = new TaskCompletionSource<bool>();
            AlertTitle = title;
            AlertMessage = message;
            AlertConfirmText = confirmText ?? string.Empty;
            AlertIsSingleButton = confirmText == null;
            IsAlertVisible = true;
            return _alert.Task;
        }

        public void OnAlertOk() => _alert?.TrySetResult(true);

        public void OnAlertCancel() => _alert?.TrySetResult(false);

        // ---------- upload bar ----------

        private bool _isUploading;
        public bool IsUploading { get => _isUploading; protected set => Set(ref _isUploading, value); }

        private double _uploadProgress;
        public double UploadProgress { get => _uploadProgress; protected set => Set(ref _uploadProgress, value); }

        // ---------- item commands ----------

        /// <summary>Pauses or resumes the page's player on this video; a paused video shows the pause badge.</summary>
        private void TogglePlay(VideoItem? video)
        {
            var player = ActiveVideoModel.Player;
            if (video == null || player == null) return;
            video.IsPlaying = !video.IsPlaying;
            video.IsPauseIconVisible = !video.IsPlaying;
            if (video.IsPlaying) player.Play();
            else player.Pause();
        }

        private async Task ToggleLikeAsync(VideoItem? video)
        {
            if (video == null) return;
            bool like = !video.IsLiked;
            var count = like
                ? await Videos.LikeVideoAsync(video.Id, LoggedInUserId)
                : await Videos.UnlikeVideoAsync(video.Id, LoggedInUserId);
            if (count is not int likes)
            {
                await ShowAlert("Like failed", "Could not update the like. Please try again.");
                return;
            }
            await Cache.UpdateLikeAsync(video.Id, like, likes);
            VideoEventBus.PublishLikeChanged(video.Id, likes, like);
        }

        private void OnLikeChanged(int videoId, int likesCount, bool isLiked)
        {
            foreach (var video in Items.Where(v => v.Id == videoId))
            {
                video.IsLiked = isLiked;
                video.LikesCount = likesCount;
                video.LikeEmoji = isLiked ? "❤️" : "🤍";
            }
        }

        private async void OnNewVideoUploaded(int videoId) => await ReloadAsync();

        private void OnCommentCountChanged(int videoId, int commentsCount)
        {
            foreach (var video in Items.Where(v => v.Id == videoId))
                video.CommentsCount = commentsCount;
        }

        /// <summary>
        /// Records with the camera (up to two minutes), trims to a minute with a thumbnail, asks for
        /// a caption and uploads with the progress shown; every open list then reloads.
        /// </summary>
        private async Task RecordAsync()
        {
            var recorded = await ServiceHelper.GetService<IVideoCaptureService>().RecordVideoAsync(120);
            if (recorded == null) return;

            var (videoPath, thumbPath) = await ServiceHelper.GetService<VideoProcessingService>().ProcessAsync(recorded.FullPath);
            var caption = await Application.Current!.MainPage!.DisplayPromptAsync("Caption", "Say something about your video.", "Post", "No caption", "Caption", 150);
            var here = await Geolocation.Default.GetLastKnownLocationAsync();

            UploadProgress = 0;
            IsUploading = true;
            var videoId = await Videos.UploadVideoAsync(LoggedInUserId, videoPath, thumbPath, new CaptionConfig { Text = caption ?? string.Empty },
                here?.Latitude ?? 0, here?.Longitude ?? 0, new Progress<double>(sent => UploadProgress = sent));
            IsUploading = false;

            if (videoId is int id) VideoEventBus.PublishNewVideoUploaded(id);
            else await ShowAlert("Upload Failed", "Your video could not be uploaded. Please try again.");
        }

        private static async Task OpenProfileAsync(VideoItem? video)
        {
            if (video == null) return;
            var user = await ServiceHelper.GetService<ApiUsersService>().GetUserByIdAsync(video.UsersId)
                ?? new Users { Id = video.UsersId, Name = video.UserFirstName, Surname = video.UserLastName, ProfilePicture = video.ProfilePicturePath };
            await Application.Current!.MainPage!.Navigation.PushAsync(new ProfilePage(user));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(name);
        }
    }
}
