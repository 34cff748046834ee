using Android.App;
using Android.Content;

namespace LORNEZA.Platforms.Android;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true)]
public class MainActivity : MauiAppCompatActivity
{
    /// <summary>
    /// The camera's answer to VideoCaptureService's request comes back here; the service ignores
    /// other request codes.
    /// </summary>
    protected override void OnActivityResult(int requestCode, Result resultCode, Intent? data)
    {
        base.OnActivityResult(requestCode, resultCode, data);
        VideoCaptureService.Current?.HandleResult(requestCode, resultCode, data);
    }
}
