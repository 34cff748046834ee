/// <summary>
/// BaseUrl has no trailing slash, so paths appended to it must start with "/".
/// Each host can be pointed elsewhere through its environment variable.
/// </summary>
public static class ApiConstants
{
    /// <summary>HTTP API - no trailing slash.</summary>
    public static string BaseUrl => Host("LORNEZA_API_URL", "https://api.videoapp.example");

    /// <summary>SignalR hub path on the same host.</summary>
    public static string ChatHubUrl => BaseUrl + "/chatHub";

    /// <summary>Chat and comments API - no trailing slash.</summary>
    public static string ChatApiUrl => Host("LORNEZA_CHAT_API_URL", "https://api.chatservice.example");

    /// <summary>Nearby-people search host - no trailing slash.</summary>
    public static string NearbyUrl => Host("LORNEZA_NEARBY_URL", "https://nearby.videoapp.example");

    private static string Host(string variable, string fallback)
        => (Environment.GetEnvironmentVariable(variable) ?? fallback).TrimEnd('/');
}
