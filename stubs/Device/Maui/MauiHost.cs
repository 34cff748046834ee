// Stand-ins for MAUI's Android host classes: the application that builds the MauiApp and the
// activity that shows its window.
using Android.OS;
using Android.Runtime;

namespace Microsoft.Maui;

public abstract class MauiApplication
{
    protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

    protected abstract MauiApp CreateMauiApp();
}

public class MauiAppCompatActivity : Android.App.Activity
{
    protected override void OnCreate(Bundle? savedInstanceState) => base.OnCreate(savedInstanceState);

    protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent? data)
        => base.OnActivityResult(requestCode, resultCode, data);
}
