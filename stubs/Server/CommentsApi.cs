// Stand-in for the backend's comments API: comments and replies on videos, with likes.
namespace Stubs.Server;

public static class CommentsApi
{
    public record AddComment(int VideoId, int UserId, string? UserName, string Text, int? ParentCommentId);

    public static void MapComments(this WebApplication app, Store store)
    {
        app.MapPost("/api/comments", (AddComment req) =>
        {
            lock (store)
            {
                var user = store.FindUser(req.UserId);
                if (user == null || string.IsNullOrWhiteSpace(req.Text)) return Results.BadRequest();
                if (req.ParentCommentId is int parent && store.Comments.All(c => c.Id != parent)) return Results.NotFound();
                var comment = new Comment
                {
                    Id = store.NextId(), VideoId = req.VideoId, UserId = user.Id, UserName = req.UserName ?? user.FullName,
                    ProfileImagePath = user.ProfilePicture, Text = req.Text, PostedAt = DateTime.UtcNow, ParentCommentId = req.ParentCommentId
                };
                store.Comments.Add(comment);
                return Results.Ok(comment);
            }
        });

        app.MapGet("/api/comments/video/{videoId:int}/full", (int videoId) =>
        {
            lock (store)
            {
                var top = store.Comments.Where(c => c.VideoId == videoId && c.ParentCommentId == null).ToList();
                foreach (var c in top) c.Replies = RepliesOf(store, c.Id);
                return Results.Ok(top);
            }
        });

        app.MapGet("/api/comments/{commentId:int}/replies", (int commentId) =>
        {
            lock (store) return Results.Ok(RepliesOf(store, commentId));
        });

        app.MapGet("/api/comments/video/{videoId:int}/count", (int videoId) =>
        {
            lock (store) return Results.Ok(store.Comments.Count(c => c.VideoId == videoId));
        });

        app.MapPost("/api/comments/{commentId:int}/likes", (int commentId, int userId) =>
            Like(store, commentId, userId, (c, u) => c.Likers.Add(u)));

        app.MapDelete("/api/comments/{commentId:int}/likes", (int commentId, int userId) =>
            Like(store, commentId, userId, (c, u) => c.Likers.Remove(u)));

        app.MapGet("/api/comments/{commentId:int}/likes/count", (int commentId) =>
        {
            lock (store) return Results.Ok(store.Comments.FirstOrDefault(c => c.Id == commentId)?.LikesCount ?? 0);
        });

        app.MapGet("/api/comments/{commentId:int}/likes/users", (int commentId) =>
        {
            lock (store)
            {
                var comment = store.Comments.FirstOrDefault(c => c.Id == commentId);
                return Results.Ok(store.Users.Where(u => comment?.Likers.Contains(u.Id) == true).ToList());
            }
        });

        app.MapGet("/api/comments/{commentId:int}/likes/has-liked", (int commentId, int userId) =>
        {
            lock (store) return Results.Ok(store.Comments.Any(c => c.Id == commentId && c.Likers.Contains(userId)));
        });

        app.MapPost("/api/comments/liked-by-user", (int userId, List<int> commentIds) =>
        {
            lock (store)
                return Results.Ok(store.Comments.Where(c => commentIds.Contains(c.Id) && c.Likers.Contains(userId)).Select(c => c.Id).ToList());
        });
    }

    private static List<Comment> RepliesOf(Store store, int commentId)
        => store.Comments.Where(c => c.ParentCommentId == commentId).OrderBy(c => c.PostedAt).ToList();

    private static IResult Like(Store store, int commentId, int userId, Action<Comment, int> change)
    {
        lock (store)
        {
            var comment = store.Comments.FirstOrDefault(c => c.Id == commentId);
            if (comment == null || store.FindUser(userId) == null) return Results.NotFound();
            change(comment, userId);
            return Results.Ok(comment.LikesCount);
        }
    }
}
