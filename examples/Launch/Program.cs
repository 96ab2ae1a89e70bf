// The host's part, and no more: starts the stand-in server, points the app's settings at it,
// launches the activity marked MainLauncher on a new stand-in device and prints what it shows.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using StandIn;
using StandIn.Server;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

var server = new StandInServer();
// App.driverServer and App.googleDirections read these variables each time they are used, so
// setting them before Launch sends every app request to this server instead of the built-in
// defaults.
Environment.SetEnvironmentVariable("DRIVER_SERVER_URL", server.BaseUrl);
Environment.SetEnvironmentVariable("DIRECTIONS_URL", server.DirectionsUrl);
string root = Path.Combine(Path.GetTempPath(), "driver-navigation-device");
// Removing any earlier folder recursively makes each run start from an empty device directory
// rather than from the files a previous run left behind.
if (Directory.Exists(root)) Directory.Delete(root, true);

Console.WriteLine("Launching on a new device at " + root);
var activity = (FormsApplicationActivity)Host.Launch(typeof(driverNavigationApp.Android.MainActivity).Assembly, root);
// A fixed half-second wait lets work started during launch run before the state below is read;
// nothing checks that it has finished.
Thread.Sleep(500);

Console.WriteLine();
Console.WriteLine("Activity: " + activity.GetType().FullName + ", app status " + DriverNavigationApp.App.status);
Console.WriteLine("Push registration id: " + Gcm.Client.GcmClient.GetRegistrationId(activity));
Console.WriteLine("Page tree:");
// Walks the Forms logical tree depth first, adding two spaces of indent per level, quoting the
// text of Buttons and Labels and naming the renderer the activity holds for the element, if there
// is one.
void Print(Element element, string indent)
{
    var renderer = activity.Renderers.FirstOrDefault(r => r.Element == element);
    string text = element is Button b ? " \"" + b.Text + "\"" : element is Label l ? " \"" + l.Text + "\"" : "";
    Console.WriteLine(indent + element.GetType().Name + text + (renderer == null ? "" : "  [" + renderer.GetType().Name + "]"));
    foreach (var child in ((IElementController)element).LogicalChildren) Print(child, indent + "  ");
}
Print(Application.Current.MainPage, "  ");
Console.WriteLine("Notifications: " + (Phone.Notifications.Count == 0 ? "none" : string.Join("; ", Phone.Notifications.Select(n => n.Key + " " + n.Value.Title + ": " + n.Value.Text))));
var hud = AndroidHUD.AndHUD.Shared;
Console.WriteLine("HUD: " + (hud.IsShowing ? hud.Header + " " + hud.Status : "not shown"));
// Lists every request the server object recorded, in order, as method then path, or "none" when
// nothing reached it.
Console.WriteLine("Server requests: " + (server.Requests.Count == 0 ? "none" : string.Join(", ", server.Requests.Select(r => r.Method + " " + r.Path))));
// The host is killed before the server is disposed, so the app stops running before the URLs it
// was pointed at go away.
Host.Kill();
server.Dispose();
