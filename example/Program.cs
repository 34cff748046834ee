// The Android host's part: creates LORNEZA's MainApplication and MainActivity as Android would, puts
// the app's window on the phone's text screen and reads typed commands until the person quits.
using Android.Runtime;
using LORNEZA.Platforms.Android;
using Stubs.Device;

Phone.Start(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "lorneza-phone"));
Phone.Launch(new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
Phone.Launch(new MainActivity());

while (true)
{
    Console.WriteLine();
    Console.Write(Phone.Screen.Render());
    Console.Write("> ");
    var line = Console.ReadLine();
    if (line == null || line.Trim() == "quit") break;
    if (line.Trim().Length == 0) continue;
    var problem = await Phone.Screen.Run(line);
    if (problem != null) Console.WriteLine("! " + problem);
}
