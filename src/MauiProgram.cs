/*
 * Builds the MAUI app by registering services and pages in the dependency-injection container,
 * then building it. The API, video, heartbeat and live services are singletons, and several
 * interfaces are bound to Android implementations. The built service provider is then passed to
 * ServiceHelper, so code outside constructor injection can resolve services.
 */
using Microsoft.Extensions.DependencyInjection;
using LORNEZA.Helpers;
using LORNEZA.Services;

namespace LORNEZA;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder.UseMauiApp<App>();

		RegisterAudioService(builder);
		RegisterPages(builder);

		// One instance of each service for the whole app.
		builder.Services.AddSingleton<ApiUsersService>();
		builder.Services.AddSingleton<ApiChatsService>();
		builder.Services.AddSingleton<ApiCommentsService>();
		builder.Services.AddSingleton<ApiVideosService>();
		builder.Services.AddSingleton<HeartbeatService>();
		builder.Services.AddSingleton<VideoCacheService>();
		builder.Services.AddSingleton<VideoPrefetchService>();
		builder.Services.AddSingleton<IVideoProcessingService, LORNEZA.Platforms.Android.VideoProcessingService>();
		// Registered under its own type, apart from the IVideoProcessingService entry above.
		builder.Services.AddSingleton<VideoProcessingService>();
		builder.Services.AddSingleton<IVideoCaptureService, LORNEZA.Platforms.Android.VideoCaptureService>();
		builder.Services.AddSingleton<IVideoThumbnailService, LORNEZA.Platforms.Android.Services.VideoThumbnailService>();
		builder.Services.AddSingleton<LiveService>();

		var app = builder.Build();
		// Initialize takes the built provider, so it can only run after Build.
		ServiceHelper.Initialize(app.Services);
		return app;
	}

	private static void RegisterAudioService(MauiAppBuilder builder)
	{
		builder.Services.AddSingleton<IAudioRecorderService, LORNEZA.Platforms.Android.AndroidAudioRecorderService>();
		// DependencyService is a separate registry from the DI container, so lookups through it
		// and through IAudioRecorderService can give different instances.
		Microsoft.Maui.Controls.DependencyService.Register<LORNEZA.Platforms.Android.AndroidAudioRecorderService>();
	}

	/// <summary>
	/// Transient pages get a fresh instance, with its dependencies injected, on every resolution.
	/// </summary>
	private static void RegisterPages(MauiAppBuilder builder)
	{
		// Register pages that need DI injection
		builder.Services.AddTransient<Contacts>();
		builder.Services.AddTransient<Home>();
		builder.Services.AddTransient<ChatPage>();
		builder.Services.AddTransient<ProfilePage>();
	}
}
