using LORNEZA.Helpers;
using LORNEZA.Services;

namespace LORNEZA;

public class App : Application
{
    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new NavigationPage(new MainPage()));
    }

    /// <summary>
    /// The heartbeat only runs while the app is in the foreground.
    /// </summary>
    protected override void OnSleep()
    {
        ServiceHelper.GetService<HeartbeatService>().Pause();
    }

    protected override void OnResume()
    {
        ServiceHelper.GetService<HeartbeatService>().Resume();
    }
}
