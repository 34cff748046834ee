using System.Net.Http.Json;
using LORNEZA.Models;

namespace LORNEZA.Services
{
    /// <summary>
    /// HTTP client for the videos API. Like ApiCommentsService, every method catches exceptions and
    /// returns an empty list, null or false, so failures look like empty data.
    /// </summary>
    public class ApiVideosService
    {
        private readonly HttpClient _http;

        public static HttpClient CreateDefaultClient()
        {
            return new HttpClient
            {
                BaseAddress = new Uri(ApiConstants.BaseUrl + "/"),
                Timeout = TimeSpan.FromMinutes(10)
            };
        }

        public ApiVideosService(HttpClient httpClient)
        {
            _http = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public ApiVideosService()
            : this(CreateDefaultClient())
        {
        }

        /// <summary>
        /// Every video, newest first, with IsLiked telling whether this user liked each.
        /// </summary>
        public Task<List<VideoModel>> GetVideosAsync(int userId)
        {
            return GetListAsync<VideoModel>($"api/videos?userId={userId}");
        }

        /// <summary>
        /// The videos one user uploaded, newest first, with IsLiked for the viewing user.
        /// </summary>
        public Task<List<VideoModel>> GetUserVideosAsync(int ownerId, int viewerId)
        {
            return GetListAsync<VideoModel>($"api/videos/user/{ownerId}?userId={viewerId}");
        }

        /// <summary>
        /// The video's like count after the change, or null when the server refused it.
        /// </summary>
        public async Task<int?> LikeVideoAsync(int videoId, int userId)
        {
            return await CountAsync(() => _http.PostAsync($"api/videos/{videoId}/likes?userId={userId}", null));
        }

        public async Task<int?> UnlikeVideoAsync(int videoId, int userId)
        {
            return await CountAsync(() => _http.DeleteAsync($"api/videos/{videoId}/likes?userId={userId}"));
        }

        public Task<List<Users>> GetLikersAsync(int videoId)
        {
            return GetListAsync<Users>($"api/videos/{videoId}/likes/users");
        }

        private async Task<List<T>> GetListAsync<T>(string path)
        {
            try
            {
                return await _http.GetFromJsonAsync<List<T>>(path) ?? new List<T>();
            }
            catch (Exception)
            {
                return new List<T>();
            }
        }

        private static async Task<int?> CountAsync(Func<Task<HttpResponseMessage>> send)
        {
            try
            {
                var response = await send();
                return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<int>() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
