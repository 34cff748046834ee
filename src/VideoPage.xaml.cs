/*
 * Shows a video's comments with the signed-in user's likes on them, and reloads the whole list
 * after every successful post, reply or like change. Comments and liked comment ids come from
 * ApiCommentsService and are wrapped as CommentRow items in an observable collection bound to the
 * page. After a post, the comment count is fetched again and published on VideoEventBus so open
 * feeds can update their counters.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;
using LORNEZA.Helpers;
using LORNEZA.Models;
using LORNEZA.Services;

namespace LORNEZA;

/// <summary>
/// One video's comments with their replies: post one, reply to one, like or unlike one, see who
/// liked a comment or the video.
/// </summary>
public partial class VideoPage : ContentPage
{
    /// <summary>One comment as the list shows it, with its replies and the signed-in user's like.</summary>
    public class CommentRow(CommentModelDb source, bool liked)
    {
        public CommentModelDb Source { get; } = source;
        public CommentModel Comment { get; } = new(source);
        /// <summary>
        /// Replies get no like state of their own; only the top-level comment's like is tracked in
        /// the row.
        /// </summary>
        public List<CommentModel> Replies { get; } = source.Replies.Select(r => new CommentModel(r)).ToList();
        public bool Liked { get; } = liked;
        /// <summary>
        /// For example, a liked comment with 3 likes reads "❤️ 3". The count changes only when the
        /// list reloads.
        /// </summary>
        public string LikeText => $"{(Liked ? "❤️" : "🤍")} {Source.LikesCount}";
    }

    private readonly ApiCommentsService _comments = ServiceHelper.GetService<ApiCommentsService>();
    private readonly VideoItem _video;

    public ObservableCollection<CommentRow> Comments { get; } = new();

    public VideoPage(VideoItem video)
    {
        InitializeComponent();
        _video = video;
        // An empty caption falls back to the uploader's name.
        CaptionLabel.Text = string.IsNullOrEmpty(video.Caption) ? video.UploadedBy : video.Caption;
        // Set once here; liking the video elsewhere does not refresh this text.
        VideoLikesButton.Text = $"❤️ {video.LikesCount} likes";
        BindingContext = this;
    }

    /// <summary>
    /// Reads 0 when no user id is stored.
    /// </summary>
    private static int LoggedInUserId => Preferences.Get("LoggedInUsersId", 0);

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Reloads every time the page appears, so returning to it shows fresh comments.
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        var comments = await _comments.GetCommentsForVideoAsync(_video.Id);
        // One request covers every loaded comment id, and membership is then checked per comment.
        var liked = await _comments.GetLikedCommentIdsAsync(LoggedInUserId, comments.Select(c => c.Id).ToList());
        // Clearing only after both awaits means the old list stays visible while fetching.
        Comments.Clear();
        foreach (var comment in comments)
            Comments.Add(new CommentRow(comment, liked.Contains(comment.Id)));
    }

    private async void OnPostClicked(object sender, EventArgs e)
    {
        // The entry is cleared only on success, so the text stays for a retry.
        if (await PostAsync(_comments.AddCommentAsync(_video.Id, LoggedInUserId, CommentEntry.Text ?? string.Empty)))
            CommentEntry.Text = string.Empty;
    }

    private async void OnReplyClicked(object sender, EventArgs e)
    {
        if (sender is not Button { CommandParameter: CommentRow row }) return;
        var text = await DisplayPromptAsync("Reply", $"Reply to {row.Source.UserName}", "Reply", "Cancel");
        // Null means Cancel was pressed; an empty reply is still sent and left to the server's
        // refusal.
        if (text != null)
            await PostAsync(_comments.AddReplyAsync(_video.Id, LoggedInUserId, text, row.Source.Id));
    }

    /// <summary>Refuses an empty or failed post; else the feed gets the new count and the list reloads.</summary>
    private async Task<bool> PostAsync(Task<bool> posting)
    {
        if (!await posting)
        {
            await DisplayAlert("Comment", "Write something first, or try again.", "OK");
            return false;
        }
        // The count is fetched from the server rather than incremented locally.
        VideoEventBus.PublishCommentCountChanged(_video.Id, await _comments.GetCommentCountAsync(_video.Id));
        await LoadAsync();
        return true;
    }

    private async void OnLikeCommentClicked(object sender, EventArgs e)
    {
        if (sender is not Button { CommandParameter: CommentRow row }) return;
        // The direction comes from the like state captured at the last load: a row with Liked true
        // is unliked.
        var done = row.Liked
            ? await _comments.UnlikeCommentAsync(row.Source.Id, LoggedInUserId)
            : await _comments.LikeCommentAsync(row.Source.Id, LoggedInUserId);
        // On failure nothing is shown and the row keeps its old state.
        if (done) await LoadAsync();
    }

    private void OnCommentLikersClicked(object sender, EventArgs e)
    {
        if (sender is Button { CommandParameter: CommentRow row })
            this.ShowPopup(new LikesPopup(row.Source.Id));
    }

    private void OnVideoLikersClicked(object sender, EventArgs e)
    {
        // Passes the video id with a second argument of true, unlike the comment likers call,
        // which passes only the comment id.
        this.ShowPopup(new LikesPopup(_video.Id, true));
    }
}
