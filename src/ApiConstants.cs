/// <summary>
/// BaseUrl has no trailing slash, so paths appended to it must start with "/".
/// </summary>
public static class ApiConstants
{
    /// <summary>HTTP API - no trailing slash.</summary>
    public const string BaseUrl = "https://api.videoapp.example";

    /// <summary>SignalR hub path on the same host.</summary>
    public const string ChatHubUrl = "https://api.videoapp.example/chatHub";
}
