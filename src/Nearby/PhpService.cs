using System.Net.Http.Json;
using System.Text.Json;

namespace LORNEZA
{
    /// <summary>
    /// Client of the nearby-search server. The searches are synchronous, as the search page calls
    /// them; any failure gives an empty list.
    /// </summary>
    public static class PhpService
    {
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>Users within the distance (for example "10 km") of the user at this address.</summary>
        public static List<NearbyUser> SearchIPv4(string distanceText, string ip)
            => Search($"distance={Uri.EscapeDataString(distanceText)}&ip={Uri.EscapeDataString(ip)}");

        /// <summary>The same search, keeping only users online now; it also sends whether this user is looking.</summary>
        public static List<NearbyUser> SearchUsersIPv4(string distanceText, string ip, bool isLooking)
            => Search($"distance={Uri.EscapeDataString(distanceText)}&ip={Uri.EscapeDataString(ip)}&online=1&looking={(isLooking ? 1 : 0)}");

        private static List<NearbyUser> Search(string query)
        {
            try
            {
                using var response = Http.Send(new HttpRequestMessage(HttpMethod.Get, $"{ApiConstants.NearbyUrl}/search.php?{query}"));
                if (!response.IsSuccessStatusCode) return new List<NearbyUser>();
                using var body = response.Content.ReadAsStream();
                return JsonSerializer.Deserialize<List<NearbyUser>>(body, JsonSerializerOptions.Web) ?? new List<NearbyUser>();
            }
            catch (Exception)
            {
                return new List<NearbyUser>();
            }
        }

        /// <summary>Ends the match between this user and the opponent, both by their transient ids.</summary>
        public static async Task<bool> KickAsync(string myId, string opponentId)
        {
            try
            {
                var response = await Http.PostAsJsonAsync($"{ApiConstants.NearbyUrl}/kick.php", new { MyId = myId, OpponentId = opponentId });
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The device's IPv4 address as the nearby-search server sees it; empty when unreachable.</summary>
        internal static string GetIp()
        {
            try
            {
                using var response = Http.Send(new HttpRequestMessage(HttpMethod.Get, $"{ApiConstants.NearbyUrl}/ip.php"));
                using var reader = new StreamReader(response.Content.ReadAsStream());
                return response.IsSuccessStatusCode ? reader.ReadToEnd().Trim() : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        internal static Task<HttpResponseMessage> PostAsync(string page, object body)
            => Http.PostAsJsonAsync($"{ApiConstants.NearbyUrl}/{page}", body);
    }

    public static class MatchPresenceManager
    {
        public static string GetUserIp() => PhpService.GetIp();

        /// <summary>Whether this user is looking for people tonight; saved in Preferences.</summary>
        public static bool GetMyIsLooking() => Preferences.Get("IsLooking", true);

        /// <summary>The transient id of the user this one is matched with; empty when none.</summary>
        public static string GetOpponentTransientId() => Preferences.Get("OpponentTransientId", string.Empty);
    }

    public static class ToolSelectionManager
    {
        public static string? MyPlatformToolText { get; set; }
        public static bool IsToolSelectedFlag { get; set; }
        public static List<string> SelectedTools { get; } = new();

        public static void ClearTools() => SelectedTools.Clear();
    }

    public static class SharedServicesManager
    {
        /// <summary>Sends this user's selected tools to the nearby-search server, without waiting.</summary>
        public static void SendToolListToPhp()
        {
            var body = new { Ip = MatchPresenceManager.GetUserIp(), Tools = ToolSelectionManager.SelectedTools.ToList() };
            _ = PhpService.PostAsync("tools.php", body).ContinueWith(t => _ = t.Exception);
        }
    }

    public class MainPageViewModel
    {
        public static class SharedState
        {
            public static Profile? MyProfile { get; set; }
        }

        public class Profile
        {
            public string ProfileId { get; set; } = string.Empty;
        }
    }

    /// <summary>Shown at first start; the search page tells it when a profile has been made.</summary>
    public class startupPage
    {
        public static startupPage? Instance { get; set; }

        public bool ProfileCreated { get; private set; }

        public void OnProfileCreated() => ProfileCreated = true;
    }
}
