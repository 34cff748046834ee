using LORNEZA.Models;

namespace LORNEZA.Services;

/// <summary>
/// In-process event bus for video-related state changes that need to be
/// reflected across several view models without manual wiring. The bus
/// decouples the emitter from its consumers.
/// </summary>
public static class VideoEventBus
{
    /// <summary>Fires when a video's like count or like state changes.
    /// Args: (videoId, newLikesCount, isLiked).</summary>
    public static event Action<int, int, bool>? LikeChanged;

    /// <summary>Fires when a video's comment count changes.
    /// Args: (videoId, newCommentsCount).</summary>
    public static event Action<int, int>? CommentCountChanged;

    /// <summary>Fires when the current user uploads a new video, so any
    /// page showing that user's videos can refresh its list.
    /// Args: newVideoId.</summary>
    public static event Action<int>? NewVideoUploaded;

    /// <summary>
    /// Handlers run on the publisher's thread, one after another. A handler that throws stops the
    /// rest and the exception reaches the publisher. With no subscribers, this does nothing.
    /// </summary>
    public static void PublishLikeChanged(int videoId, int likesCount, bool isLiked)
        => LikeChanged?.Invoke(videoId, likesCount, isLiked);

    /// <summary>
    /// Same delivery rules as PublishLikeChanged. Static events keep subscribers alive until they
    /// unsubscribe.
    /// </summary>
    public static void PublishCommentCountChanged(int videoId, int commentsCount)
        => CommentCountChanged?.Invoke(videoId, commentsCount);

    public static void PublishNewVideoUploaded(int videoId)
        => NewVideoUploaded?.Invoke(videoId);
}
