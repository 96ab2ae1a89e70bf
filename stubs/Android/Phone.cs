// Stand-in: the Android device and the host program that launches the app. It keeps the
// device state a run can read and set, and does the operating system's part of the lifecycle:
// starting activities, binding services, delivering broadcasts, alarms, fixes and taps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace StandIn
{
    /// <summary>The device: state that the app reads and the run sets.</summary>
    public static class Phone
    {
        public static readonly object Sync = new object();
        public static string Root;
        public static string Release = "8.1.0";
        public static int SdkInt = 27;
        public static string Manufacturer = "Acme", Model = "X1";
        public static int HeightPixels = 1920, WidthPixels = 1080;
        public static float Density = 3.0f;
        public static string SimSerialNumber = "8944100000000000001", Line1Number = "+440000000001", DeviceId = "350000000000001";
        public static bool HasMobile = true, MobileConnected, HasWifi = true, WifiConnected = true, HasPlayServices = true;
        public static bool GpsEnabled = true, NetworkLocationEnabled = true;
        public static HashSet<string> Granted = new HashSet<string>();
        /// <summary>What the user answers to a permission request.</summary>
        public static bool GrantOnRequest;
        /// <summary>A permission dialog is already up: Android answers a new request with empty arrays.</summary>
        public static bool PermissionDialogShowing;
        public static string PackageName, VersionName;
        public static int VersionCode;
        public static List<string> ManifestPermissions = new List<string>();
        public static Dictionary<int, Notification> Notifications = new Dictionary<int, Notification>();
        public static List<Alarm> Alarms = new List<Alarm>();
        public static List<string> PlayedSounds = new List<string>();
        public static List<Dialog> Dialogs = new List<Dialog>();
        public static List<string> CanvasOps = new List<string>();
        public static List<Android.OS.PowerManager.WakeLock> WakeLocks = new List<Android.OS.PowerManager.WakeLock>();
        public static Dictionary<string, string> Preferences = new Dictionary<string, string>();
        public static long Clock;
        /// <summary>The app's task stays in recents once started, also after its process ends.</summary>
        public static bool TaskInRecents;
        public static long TotalMem = 2147483648L, AvailMem = 1073741824L, Threshold = 134217728L;
        public static Assembly App;
        public static Type ResourceClass;
        public static string ResourcesDir => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static string ExternalStorage => Path.Combine(Root, "sdcard");
        /// <summary>The app's own files: SpecialFolder.Personal, which .NET finds as $HOME/Documents.</summary>
        public static string FilesDir => Path.Combine(Root, "Documents");

        /// <summary>A new device: fresh state, the app's manifest read, its folder as HOME.</summary>
        public static void Reset(string root)
        {
            Root = root;
            Directory.CreateDirectory(FilesDir);
            Directory.CreateDirectory(Path.Combine(ExternalStorage, "download"));
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, ".config"));
            Notifications.Clear(); Alarms.Clear(); PlayedSounds.Clear(); Dialogs.Clear(); CanvasOps.Clear();
            WakeLocks.Clear(); Preferences.Clear(); Granted.Clear();
            Clock = 0; GrantOnRequest = false; PermissionDialogShowing = false; TaskInRecents = false;
            Release = "8.1.0"; SdkInt = 27; HasMobile = true; MobileConnected = false; HasWifi = true; WifiConnected = true;
            HasPlayServices = true; GpsEnabled = true; NetworkLocationEnabled = true;
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"));
            XNamespace android = "http://schemas.android.com/apk/res/android";
            PackageName = (string)manifest.Root.Attribute("package");
            VersionName = (string)manifest.Root.Attribute(android + "versionName");
            VersionCode = int.Parse((string)manifest.Root.Attribute(android + "versionCode"));
            ManifestPermissions = manifest.Root.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")).ToList();
        }

        internal static void Record<T>(List<T> list, T item) { lock (Sync) list.Add(item); }

        /// <summary>The resource's name for an id of the app's Resource class, e.g. Raw.tickS.</summary>
        public static string ResourceName(string kind, int id)
        {
            var nested = ResourceClass?.GetNestedType(kind);
            var field = nested?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
            return field?.Name;
        }

        public static int ResourceId(string kind, string name)
        {
            var field = ResourceClass?.GetNestedType(kind)?.GetField(name);
            return field == null ? 0 : (int)field.GetRawConstantValue();
        }

        /// <summary>The file of a resource in the app's Resources folder, or null.</summary>
        public static string ResourceFile(string folder, string name)
        {
            string dir = Path.Combine(ResourcesDir, folder);
            if (name == null || !Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Alarm
    {
        public AlarmType Type;
        public long TriggerAt;
        public PendingIntent Operation;
    }

    /// <summary>The host's part: launches the app and passes it the device's events.</summary>
    public static class Host
    {
        public static readonly List<Activity> Activities = new List<Activity>();
        internal static readonly List<Service> Services = new List<Service>();
        internal static readonly List<(IServiceConnection connection, Service service)> Bindings = new List<(IServiceConnection, Service)>();
        internal static Application.AppContextImpl AppContext;

        public static Activity Current => Activities.LastOrDefault(a => !a.IsFinishing);
        public static IReadOnlyList<Service> RunningServices => Services;

        /// <summary>Stops what runs, resets the device in root and starts the app's MainLauncher activity.</summary>
        public static Activity Launch(Assembly app, string root)
        {
            Kill();
            Phone.App = app;
            Phone.ResourceClass = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            Phone.Reset(root);
            return Start();
        }

        /// <summary>Starts the MainLauncher activity on the device as it is (the app's process may run).</summary>
        public static Activity Start()
        {
            AppContext = AppContext ?? new Application.AppContextImpl();
            var launcher = Phone.App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(launcher, new Intent(AppContext, launcher));
            return Current;
        }

        /// <summary>Ends every activity and service, as when the process is killed.</summary>
        public static void Kill()
        {
            foreach (var a in Activities.ToList()) Destroy(a);
            foreach (var s in Services.ToList()) s.OnDestroy();
            Services.Clear(); Bindings.Clear(); Activities.Clear();
            Android.Gms.Location.LocationServices.FusedLocationApi.Forget(null);
            Xamarin.Forms.Forms.Context = null;
        }

        internal static void StartActivity(Type type, Intent intent)
        {
            var running = Activities.FirstOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (running != null && (intent.Flags & (ActivityFlags.SingleTop | ActivityFlags.ClearTop)) != 0)
            {
                // Android brings the activity to the front, so a paused one resumes.
                running.DeliverNewIntent(intent);
                if (!running.Resumed) running.OnResume();
                return;
            }
            Console.WriteLine("ActivityManager: START " + type.Name);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.IsTaskRoot = Activities.All(a => a.IsFinishing);
            Activities.Add(activity);
            Phone.TaskInRecents = true;
            activity.OnCreate(null);
            bool noHistory = type.GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;
            if (activity.IsFinishing || Activities.Last() != activity)
            {
                // Finished in OnCreate, or it started another activity there and leaves no history.
                if (activity.IsFinishing || noHistory) Destroy(activity);
                return;
            }
            activity.OnPostCreate(null);
            activity.OnResume();
            foreach (var below in Activities.Where(a => a != activity && a.Resumed).ToList())
                below.OnPause();
        }

        public static void Pause() => Current.OnPause();
        public static void Resume() => Current.OnResume();

        public static void Destroy(Activity activity)
        {
            activity.IsFinishing = true;
            activity.OnDestroy();
            Activities.Remove(activity);
        }

        /// <summary>Pauses the activity, saves its state, destroys it and creates it again with that state.</summary>
        public static Activity Recreate(bool resume = true)
        {
            var old = Current;
            var state = new Android.OS.Bundle();
            if (old.Resumed) old.OnPause();
            old.OnSaveInstanceState(state);
            Destroy(old);
            var activity = (Activity)Activator.CreateInstance(old.GetType());
            activity.Intent = old.Intent;
            activity.IsTaskRoot = true;
            Activities.Add(activity);
            activity.OnCreate(state);
            activity.OnRestoreInstanceState(state);
            activity.OnPostCreate(state);
            if (resume) activity.OnResume();
            return activity;
        }

        /// <summary>Delivers a broadcast to the receivers whose IntentFilter names its action, or to its component.</summary>
        public static void SendBroadcast(Intent intent)
        {
            AppContext = AppContext ?? new Application.AppContextImpl();
            IEnumerable<Type> receivers = intent.ComponentType != null
                ? new[] { intent.ComponentType }
                : Phone.App.GetTypes().Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            foreach (var type in receivers.ToList())
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(AppContext, intent);
        }

        /// <summary>A fix from the fused location provider, handed to every registered listener.</summary>
        public static void DeliverLocation(double lat, double lng, float accuracy = 5, float speed = 0)
        {
            var fix = new Android.Locations.Location("fused") { Latitude = lat, Longitude = lng, Accuracy = accuracy, Speed = speed, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            foreach (var listener in Android.Gms.Location.LocationServices.FusedLocationApi.Listeners)
                listener.OnLocationChanged(fix);
        }

        /// <summary>Taps a posted notification: its content intent is sent, and auto-cancel removes it.</summary>
        public static void TapNotification(int id)
        {
            var n = Phone.Notifications[id];
            if (n.AutoCancel) Phone.Notifications.Remove(id);
            n.ContentIntent?.Send();
        }

        /// <summary>Moves the device clock on and fires the alarms that are due, in time order.</summary>
        public static void AdvanceClock(long ms)
        {
            Phone.Clock += ms;
            while (true)
            {
                Alarm due;
                lock (Phone.Sync)
                {
                    due = Phone.Alarms.Where(a => a.TriggerAt <= Phone.Clock).OrderBy(a => a.TriggerAt).FirstOrDefault();
                    if (due == null) return;
                    Phone.Alarms.Remove(due);
                }
                due.Operation.Send();
            }
        }
    }
}
