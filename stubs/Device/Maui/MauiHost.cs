// Stand-ins for MAUI's Android host classes: the application that builds the MauiApp when Android
// creates it, and the activity that opens the app's window and puts it on the phone's screen.
using Android.OS;
using Android.Runtime;
using Stubs.Device;

namespace Microsoft.Maui;

public abstract class MauiApplication
{
    protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

    public static MauiApplication Current { get; private set; } = null!;

    public IApplication Application { get; private set; } = null!;

    protected abstract MauiApp CreateMauiApp();

    public virtual void OnCreate()
    {
        var app = CreateMauiApp();
        Current = this;
        Application = app.Services.GetRequiredService<IApplication>();
        Application.Handler = new ApplicationHandler(app.Services);
    }

    /// <summary>The platform side of the application: the context MAUI finds its services in, animations among them.</summary>
    private class ApplicationHandler : Microsoft.Maui.Handlers.ElementHandler<IApplication, object>
    {
        public ApplicationHandler(IServiceProvider services) : base(new PropertyMapper<IApplication>())
            => SetMauiContext(new MauiContext(services));

        protected override object CreatePlatformElement() => new();
    }
}

public class MauiAppCompatActivity : Android.App.Activity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        var window = (Window)MauiApplication.Current.Application.CreateWindow(null);
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        Phone.Screen = new Screen(window);
    }
}
