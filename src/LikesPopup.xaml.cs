/*
 * Shows the users who liked either a comment or a video, fetched each time the popup opens. The
 * constructors record which target applies, and the Opened handler calls LoadLikersAsync, which
 * picks the comments or videos service and fills the bound Likers collection. Tapping a user opens
 * that user's profile page and closes the popup.
 */
using CommunityToolkit.Maui.Views;
using System.Collections.ObjectModel;
using LORNEZA.Helpers;
using LORNEZA.Services;

namespace LORNEZA;

public partial class LikesPopup : Popup
{
    public ObservableCollection<Users> Likers { get; set; } = new();

    private readonly ApiCommentsService _commentsApi;
    private readonly ApiVideosService _videosApi;
    private readonly int? _videoId;
    private readonly int? _commentId;

    public System.Windows.Input.ICommand ProfileTappedCommand { get; }

    // Constructor for Comment Likes
    public LikesPopup(int commentId) : this(null, commentId) { }

    // Constructor for Video Likes
    public LikesPopup(int videoId, bool isVideo) : this(videoId, null) { }

    private LikesPopup(int? videoId, int? commentId)
    {
        InitializeComponent();
        _videoId = videoId;
        _commentId = commentId;

        _commentsApi = ServiceHelper.GetService<ApiCommentsService>();
        _videosApi = ServiceHelper.GetService<ApiVideosService>();
        ProfileTappedCommand = new Command<Users>(async (user) =>
        {
            if(user != null)
            {
                await Application.Current!.MainPage!.Navigation.PushAsync(new ProfilePage(user));
                // The profile page is pushed before the popup closes.
                Close();
            }
        });
        // Binding to itself lets the XAML reach Likers and ProfileTappedCommand.
        BindingContext = this;
        Opened += async (s, e) => await LoadLikersAsync();
    }

    private async Task LoadLikersAsync()
    {
        try
        {
            // Clearing first means a failed fetch leaves the list empty, not stale.
            Likers.Clear();

            List<Users> users;
            // A comment id takes precedence over a video id; if neither is set, the list stays
            // empty.
            if(_commentId.HasValue)
            {
                users = await _commentsApi.GetCommentLikersAsync(_commentId.Value);
            }
            else if(_videoId.HasValue)
            {
                users = await _videosApi.GetLikersAsync(_videoId.Value);
            }
            else
            {
                users = new List<Users>();
            }

            foreach(var user in users)
            {
                Likers.Add(user);
            }
        }
        catch(Exception)
        {
        }
    }
}
