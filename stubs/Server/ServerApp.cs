// Stand-in for LORNEZA's backend: one in-memory ASP.NET Core server answering every API the app calls.
namespace Stubs.Server;

public static class ServerApp
{
    /// <summary>Builds the server on a store of its own, or on the one given (tests arrange data there).</summary>
    public static WebApplication Build(string[] args, Store? store = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        store ??= new Store();
        builder.Services.AddSingleton(store);
        builder.Services.AddSignalR();
        var app = builder.Build();
        app.MapComments(store);
        app.MapChats(store);
        app.MapMedia(store);
        app.MapUsers(store);
        app.MapAccounts(store);
        app.MapVideos(store);
        app.MapNearby(store);
        app.MapHub<ChatHub>("/chatHub");
        return app;
    }
}
