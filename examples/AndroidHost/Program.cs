// Does Android's part and no more: creates the application, starts the launcher activity on the device stand-in and runs the main looper with the text screen and stdin input.
// Arguments: [--data DIR] where the app's files go (default ~/.local/share/dorlevan-kiosk); [--assets DIR] another Assets folder;
// [--link URL] opens the app with a link, as a tapped link does; [--notification "title=..&body=..&deeplink_path=.."] as a tapped notification with that data does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Runtime;
using DeviceStandIn;
using DorleVan.UI.Android;

var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "dorlevan-kiosk");
string assets = null, link = null;
Dictionary<string, string> notification = null;
for (var i = 0; i + 1 < args.Length; i += 2)
{
	if (args[i] == "--data") data = args[i + 1];
	else if (args[i] == "--assets") assets = args[i + 1];
	else if (args[i] == "--link") link = args[i + 1];
	else if (args[i] == "--notification") { var q = System.Web.HttpUtility.ParseQueryString(args[i + 1]); notification = q.AllKeys.ToDictionary(k => k, k => q[k]); }
}

// The app's log (Android's logcat) goes to a file; the screen keeps the terminal.
var screen = Console.Out;
Directory.CreateDirectory(data);
var log = new StreamWriter(Path.Combine(data, "log.txt")) { AutoFlush = true };
Console.SetOut(log);
Console.SetError(log);

Device.Install(Path.Combine(AppContext.BaseDirectory, "app"), typeof(MainActivity).Assembly.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant"), data, assets);
var application = new TORDENIAApplication(0, JniHandleOwnership.DoNotTransfer);
application.OnCreate();
Device.Start(typeof(MainActivity), link, notification);
// Typed input shows on the terminal already; piped input is echoed with the screens.
Screen.Run(Console.In, screen, Console.IsInputRedirected);
