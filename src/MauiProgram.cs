using Microsoft.Extensions.DependencyInjection;

namespace LORNEZA;

public static class MauiProgram
{
	private static void RegisterAudioService(MauiAppBuilder builder)
	{
		builder.Services.AddSingleton<IAudioRecorderService, LORNEZA.Platforms.Android.AndroidAudioRecorderService>();
		// Also registered with DependencyService, so DependencyService.Get callers find the
		// recorder alongside constructor injection.
		Microsoft.Maui.Controls.DependencyService.Register<LORNEZA.Platforms.Android.AndroidAudioRecorderService>();
	}

	private static void RegisterPages(MauiAppBuilder builder)
	{
		// Register pages that need DI injection
		builder.Services.AddTransient<Contacts>();
		// Transient, so each resolve builds a fresh page.
		builder.Services.AddTransient<Home>();
		builder.Services.AddTransient<ChatPage>();
		builder.Services.AddTransient<ProfilePage>();
	}
}
