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

        /// <summary>
        /// Uploads a video with its thumbnail, caption styling and location, reporting the share of
        /// the video's bytes sent (0 to 1). The new video's id, or null on any failure.
        /// </summary>
        public async Task<int?> UploadVideoAsync(
            int userId,
            string videoPath,
            string thumbnailPath,
            CaptionConfig caption,
            double latitude,
            double longitude,
            IProgress<double> progress)
        {
            try
            {
                await using var video = File.OpenRead(videoPath);
                using var form = new MultipartFormDataContent
                {
                    { new ProgressContent(video, progress), "video", Path.GetFileName(videoPath) },
                    { new ByteArrayContent(await File.ReadAllBytesAsync(thumbnailPath)), "thumbnail", Path.GetFileName(thumbnailPath) },
                    { new StringContent(userId.ToString()), "userId" },
                    { new StringContent(caption.Text), "caption" },
                    { new StringContent(caption.HexColor), "captionColor" },
                    { new StringContent(caption.Style), "captionStyle" },
                    { new StringContent(caption.FontSize.ToString(System.Globalization.CultureInfo.InvariantCulture)), "captionFontSize" },
                    { new StringContent(caption.PositionX.ToString(System.Globalization.CultureInfo.InvariantCulture)), "captionPositionX" },
                    { new StringContent(caption.PositionY.ToString(System.Globalization.CultureInfo.InvariantCulture)), "captionPositionY" },
                    { new StringContent(latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)), "latitude" },
                    { new StringContent(longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)), "longitude" },
                };

                var response = await _http.PostAsync("api/videos/upload", form);
                return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<int>() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Deletes one of the user's own videos.</summary>
        public async Task<bool> DeleteVideoAsync(int videoId, int userId)
        {
            try
            {
                var response = await _http.DeleteAsync($"api/videos/{videoId}?userId={userId}");
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>A file's bytes as request content, reporting how much of it has been sent.</summary>
        private sealed class ProgressContent(Stream source, IProgress<double> progress) : HttpContent
        {
            protected override async Task SerializeToStreamAsync(Stream stream, System.Net.TransportContext? context)
            {
                var buffer = new byte[64 * 1024];
                long sent = 0;
                int read;
                while ((read = await source.ReadAsync(buffer)) > 0)
                {
                    await stream.WriteAsync(buffer.AsMemory(0, read));
                    sent += read;
                    progress.Report((double)sent / source.Length);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = source.Length;
                return true;
            }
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
