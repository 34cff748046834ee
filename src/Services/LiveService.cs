using System.Net.Http.Json;

namespace LORNEZA
{
    /// <summary>
    /// The signed-in user's live presence on the users API.
    /// </summary>
    public class LiveService
    {
        private readonly HttpClient _http = Services.ApiUsersService.CreateDefaultClient();

        /// <summary>Tells the server the signed-in user has left; false on any failure.</summary>
        public async Task<bool> SendLeaveMessageAsync()
        {
            try
            {
                var response = await _http.PostAsJsonAsync("api/live/leave", new { UserId = Preferences.Get("LoggedInUsersId", 0) });
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
