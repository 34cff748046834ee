using System.Net.Http.Json;

namespace LORNEZA.Services
{
    /// <summary>
    /// HTTP client for the users API. Lookups return null and actions return false on any failure,
    /// so callers cannot tell a failure from "not found".
    /// </summary>
    public class ApiUsersService
    {
        private readonly HttpClient _http;

        public static HttpClient CreateDefaultClient()
        {
            return new HttpClient
            {
                BaseAddress = new Uri(ApiConstants.BaseUrl + "/"),
                Timeout = TimeSpan.FromSeconds(40)
            };
        }

        public ApiUsersService(HttpClient httpClient)
        {
            _http = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public ApiUsersService()
            : this(CreateDefaultClient())
        {
        }

        public async Task<Users?> GetUserByIdAsync(int userId)
        {
            try
            {
                return await _http.GetFromJsonAsync<Users>($"api/users/{userId}");
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Blocks a user for the signed-in user (Preferences "LoggedInUsersId").
        /// </summary>
        public async Task<bool> BlockUserAsync(int blockedUserId)
        {
            try
            {
                var response = await _http.PostAsJsonAsync(
                    "api/users/block",
                    new
                    {
                        UserId = Preferences.Get("LoggedInUsersId", 0),
                        BlockedUserId = blockedUserId
                    }
                );

                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The user whose email or phone number matches either value; null when none does.
        /// </summary>
        public async Task<Users?> GetByEmailOrPhoneAsync(string? email, string? phone)
        {
            try
            {
                var response = await _http.GetAsync(
                    $"api/users/lookup?email={Uri.EscapeDataString(email ?? "")}&phone={Uri.EscapeDataString(phone ?? "")}"
                );

                return response.IsSuccessStatusCode
                    ? await response.Content.ReadFromJsonAsync<Users>()
                    : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Task<Users?> FindUserByEmailOrPhoneAsync(string emailOrPhone)
        {
            return GetByEmailOrPhoneAsync(emailOrPhone, emailOrPhone);
        }
    }
}
