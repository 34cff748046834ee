using System.Net.Http.Json;
using LORNEZA.Helpers;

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

        // ------------------------------------------------------------
        // VERIFICATION CODES
        // ------------------------------------------------------------

        /// <summary>
        /// The server makes a code, sends it and remembers it for VerifyCodeAsync and
        /// ResetPasswordAsync.
        /// </summary>
        public Task<bool> SendVerificationEmailAsync(string email)
        {
            return PostAsync("api/users/verification/email", new { Email = email });
        }

        public Task<bool> SendVerificationSmsAsync(string phone)
        {
            return PostAsync("api/users/verification/sms", new { Phone = phone });
        }

        /// <summary>
        /// True only when the code is the last one sent to this email or phone number.
        /// </summary>
        public async Task<bool> VerifyCodeAsync(string email, string code)
        {
            try
            {
                var response = await _http.PostAsJsonAsync("api/users/verification/verify", new { Email = email, Code = code });
                return response.IsSuccessStatusCode && await response.Content.ReadFromJsonAsync<bool>();
            }
            catch (Exception)
            {
                return false;
            }
        }

        // ------------------------------------------------------------
        // ACCOUNT
        // ------------------------------------------------------------

        /// <summary>
        /// The created user, or null with the server's reason (for example an email already in
        /// use).
        /// </summary>
        public async Task<(Users? created, string error)> RegisterUserWithErrorAsync(Users user)
        {
            try
            {
                var response = await _http.PostAsJsonAsync("api/users/register", user);
                if (response.IsSuccessStatusCode)
                    return (await response.Content.ReadFromJsonAsync<Users>(), string.Empty);

                var failure = await ReadAsync<ErrorResult>(response);
                return (null, failure?.Error ?? "Registration failed. Please try again.");
            }
            catch (Exception)
            {
                return (null, "Could not reach the server. Please try again.");
            }
        }

        /// <summary>
        /// The login outcome, whatever the server decided; null only when the server could not be
        /// reached.
        /// </summary>
        public Task<LoginStatusResult?> LoginWithStatusAsync(string email, string password)
        {
            return PostForResultAsync<LoginStatusResult>("api/users/login", new { Email = email, Password = password });
        }

        public Task<DeletionCodeResult?> RequestDeletionCodeAsync(int userId, string password)
        {
            return PostForResultAsync<DeletionCodeResult>($"api/users/{userId}/deletion/request", new { Password = password });
        }

        public Task<DeletionConfirmResult?> ConfirmDeletionAsync(int userId, string code)
        {
            return PostForResultAsync<DeletionConfirmResult>($"api/users/{userId}/deletion/confirm", new { Code = code });
        }

        /// <summary>Cancels a pending deletion, so the account can log in again.</summary>
        public Task<bool> RestoreAccountAsync(int userId)
        {
            return PostAsync($"api/users/{userId}/restore", new { });
        }

        /// <summary>
        /// Sets a new password for the account with this email or phone number, given the last code
        /// sent to it.
        /// </summary>
        public Task<bool> ResetPasswordAsync(string emailOrPhone, string code, string newPassword)
        {
            return PostAsync("api/users/reset-password", new { Identifier = emailOrPhone, Code = code, Password = newPassword });
        }

        /// <summary>
        /// Forgets the saved login, so the next start does not log in on its own, and stops the
        /// heartbeat, so the user no longer shows as online.
        /// </summary>
        public void Logout()
        {
            Preferences.Remove("SavedEmail");
            SecureStorage.Remove("SavedPassword");
            ServiceHelper.GetService<HeartbeatService>().Stop();
        }

        // ------------------------------------------------------------
        // HELPERS
        // ------------------------------------------------------------

        private async Task<bool> PostAsync(string path, object body)
        {
            try
            {
                var response = await _http.PostAsJsonAsync(path, body);
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The server answers these with a result body on refusals too, so it is read whatever the status.</summary>
        private async Task<T?> PostForResultAsync<T>(string path, object body) where T : class
        {
            try
            {
                return await ReadAsync<T>(await _http.PostAsJsonAsync(path, body));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static async Task<T?> ReadAsync<T>(HttpResponseMessage response) where T : class
        {
            try
            {
                return await response.Content.ReadFromJsonAsync<T>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private sealed class ErrorResult
        {
            public string? Error { get; set; }
        }
    }

    public class LoginStatusResult
    {
        public bool Success { get; set; }
        public bool Suspended { get; set; }
        public bool PendingDeletion { get; set; }
        public int UserId { get; set; }
        public DateTime? ScheduledFor { get; set; }
        public Users? User { get; set; }
        public string? Reason { get; set; }
    }

    public class DeletionCodeResult
    {
        public bool Success { get; set; }
        public string? Reason { get; set; }
        public string? Email { get; set; }
    }

    public class DeletionConfirmResult
    {
        public bool Success { get; set; }
        public string? Reason { get; set; }
        public DateTime? ScheduledFor { get; set; }
    }
}
