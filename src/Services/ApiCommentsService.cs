/*
 * Calls the backend's comment endpoints to add comments and replies, list them, count them, and
 * add, remove, count and query likes. The read and like methods turn failures into a default
 * result (false, 0, or an empty list or set), so callers cannot tell an error from an empty
 * answer. Nothing here retries or logs. The three add methods differ only in which arguments they
 * pass to AddCommentInternalAsync, which validates and trims input before posting.
 */
using System.Net.Http.Json;
using LORNEZA.Models;

namespace LORNEZA.Services
{
    /// <summary>
    /// Handles all API-related comment operations.
    /// </summary>
    public class ApiCommentsService
    {
        private readonly HttpClient _http;
        /// <summary>
        /// The trailing slash keeps relative paths such as "api/comments" appended to the base
        /// URL's path instead of replacing its last segment.
        /// </summary>
        private static string ApiBaseUrl => ApiConstants.ChatApiUrl + "/";

        /// <summary>
        /// A new Uri is built on each access.
        /// </summary>
        public static Uri ApiBaseUri => new Uri(ApiBaseUrl);

        public static HttpClient CreateDefaultClient()
        {
            // Each request gets a 40-second timeout, and the Accept header is cleared first so
            // JSON is the only type requested.
            var client = new HttpClient
            {
                BaseAddress = ApiBaseUri,
                Timeout = TimeSpan.FromSeconds(40)
            };

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json")
            );

            return client;
        }

        public ApiCommentsService(HttpClient httpClient)
        {
            // A null client is rejected at construction.
            _http = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public ApiCommentsService()
            : this(CreateDefaultClient())
        {
        }

        /// <summary>
        /// Shared add-comment logic.
        /// </summary>
        private async Task<bool> AddCommentInternalAsync(
            int videoId,
            int userId,
            string? userName,
            string text,
            int? parentCommentId = null)
        {
            // Non-positive ids and blank text return false without a request; parentCommentId is
            // not checked, so null or any integer is passed through.
            if (videoId <= 0 || userId <= 0 || string.IsNullOrWhiteSpace(text))
                return false;

            // Input is trimmed: a userName of "  " becomes null and a text of "  hi " becomes
            // "hi".
            var request = new AddCommentRequest
            {
                VideoId = videoId,
                UserId = userId,
                UserName = string.IsNullOrWhiteSpace(userName) ? null : userName.Trim(),
                Text = text.Trim(),
                ParentCommentId = parentCommentId
            };

            HttpResponseMessage response;

            // Only the send is guarded, so a network error or timeout becomes false.
            try
            {
                response = await _http.PostAsJsonAsync("api/comments", request);
            }
            catch (Exception)
            {
                return false;
            }

            if (!response.IsSuccessStatusCode)
            {
                await response.Content.ReadAsStringAsync();
            }

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Adds a new comment to a video.
        /// </summary>
        public Task<bool> AddCommentAsync(
            int videoId,
            int userId,
            string text,
            int? parentCommentId = null)
        {
            // With three arguments, AddCommentAsync(v, u, "hi") binds to this overload; four
            // arguments whose third and fourth are strings pick the userName overload, while an
            // int fourth argument binds here as parentCommentId.
            return AddCommentInternalAsync(
                videoId,
                userId,
                null,
                text,
                parentCommentId
            );
        }

        /// <summary>
        /// Adds a new comment to a video and includes username.
        /// </summary>
        public Task<bool> AddCommentAsync(
            int videoId,
            int userId,
            string? userName,
            string text,
            int? parentCommentId = null)
        {
            return AddCommentInternalAsync(
                videoId,
                userId,
                userName,
                text,
                parentCommentId
            );
        }

        public Task<bool> AddReplyAsync(
            int videoId,
            int userId,
            string text,
            int parentCommentId)
        {
            // Unlike AddCommentAsync, the parent id is required, though it is not range-checked.
            return AddCommentInternalAsync(
                videoId,
                userId,
                null,
                text,
                parentCommentId
            );
        }

        /// <summary>
        /// Retrieve all comments for a given video.
        /// </summary>
        public async Task<List<CommentModelDb>> GetCommentsForVideoAsync(int videoId)
        {
            // Any exception, including the one GetFromJsonAsync raises for a non-success status,
            // becomes an empty list, as does a JSON null body.
            try
            {
                var response = await _http.GetFromJsonAsync<List<CommentModelDb>>(
                    $"api/comments/video/{videoId}/full"
                );

                return response ?? new List<CommentModelDb>();
            }
            catch (Exception)
            {
                return new List<CommentModelDb>();
            }
        }

        /// <summary>
        /// Retrieves all replies for a parent comment.
        /// </summary>
        public async Task<List<CommentModelDb>> GetRepliesForCommentAsync(int commentId)
        {
            try
            {
                var response = await _http.GetFromJsonAsync<List<CommentModelDb>>(
                    $"api/comments/{commentId}/replies"
                );

                return response ?? new List<CommentModelDb>();
            }
            catch (Exception)
            {
                return new List<CommentModelDb>();
            }
        }

        /// <summary>
        /// Gets the total number of comments on a video.
        /// </summary>
        public async Task<int> GetCommentCountAsync(int videoId)
        {
            try
            {
                // A failed call and a real count of zero look the same to the caller.
                return await _http.GetFromJsonAsync<int>(
                    $"api/comments/video/{videoId}/count"
                );
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Marks a comment as liked by a user.
        /// </summary>
        public async Task<bool> LikeCommentAsync(int commentId, int userId)
        {
            try
            {
                // The liking user goes in the query string with no body; UnlikeCommentAsync uses
                // the same path with DELETE.
                var response = await _http.PostAsync(
                    $"api/comments/{commentId}/likes?userId={userId}",
                    null
                );

                if (!response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsStringAsync();
                }

                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes a like from a comment.
        /// </summary>
        public async Task<bool> UnlikeCommentAsync(int commentId, int userId)
        {
            try
            {
                var response = await _http.DeleteAsync(
                    $"api/comments/{commentId}/likes?userId={userId}"
                );

                if (!response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsStringAsync();
                }

                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Task<bool> AddCommentLikeAsync(int commentId, int userId)
        {
            return LikeCommentAsync(commentId, userId);
        }

        public Task<bool> RemoveCommentLikeAsync(int commentId, int userId)
        {
            return UnlikeCommentAsync(commentId, userId);
        }

        public async Task<int> GetCommentLikeCountAsync(int commentId)
        {
            try
            {
                return await _http.GetFromJsonAsync<int>(
                    $"api/comments/{commentId}/likes/count"
                );
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public async Task<List<Users>> GetCommentLikersAsync(int commentId)
        {
            try
            {
                var response = await _http.GetFromJsonAsync<List<Users>>(
                    $"api/comments/{commentId}/likes/users"
                );

                return response ?? new List<Users>();
            }
            catch (Exception)
            {
                return new List<Users>();
            }
        }

        public async Task<bool> HasUserLikedCommentAsync(int commentId, int userId)
        {
            try
            {
                // Returns false both when the user has not liked the comment and when the call
                // fails.
                return await _http.GetFromJsonAsync<bool>(
                    $"api/comments/{commentId}/likes/has-liked?userId={userId}"
                );
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<HashSet<int>> GetLikedCommentIdsAsync(
            int userId,
            List<int> commentIds)
        {
            try
            {
                // Invalid or empty input returns an empty set without sending a request.
                if (userId <= 0 || commentIds == null || commentIds.Count == 0)
                {
                    return new HashSet<int>();
                }

                // The id list is posted as the JSON body, and the reply is read as a JSON array of
                // ints.
                var response = await _http.PostAsJsonAsync(
                    $"api/comments/liked-by-user?userId={userId}",
                    commentIds
                );

                if (!response.IsSuccessStatusCode)
                {
                    return new HashSet<int>();
                }

                var ids = await response.Content.ReadFromJsonAsync<List<int>>();

                // Duplicate ids in the reply collapse in the set, and a null body gives an empty
                // set.
                return ids != null
                    ? new HashSet<int>(ids)
                    : new HashSet<int>();
            }
            catch (Exception)
            {
                return new HashSet<int>();
            }
        }

        /// <summary>
        /// Request body for POST api/comments; PostAsJsonAsync's web defaults serialize its
        /// property names in camelCase.
        /// </summary>
        private sealed class AddCommentRequest
        {
            public int VideoId { get; set; }
            public int UserId { get; set; }
            public string? UserName { get; set; }
            public string Text { get; set; } = string.Empty;
            public int? ParentCommentId { get; set; }
        }
    }
}
