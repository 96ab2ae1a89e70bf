// Stand-in for Mono.Android: Java.Lang, Android.Runtime, Android.OS and Android.Content, the
// calls the app makes, answered from the device state in StandIn.Phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using StandIn;

namespace Java.Lang
{
    public class Object : IDisposable, Android.Runtime.IJavaObject
    {
        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing) { }
    }

    public class Thread
    {
        public static void Sleep(long ms) => System.Threading.Thread.Sleep((int)ms);
    }

    public class SecurityException : System.Exception
    {
        public SecurityException(string message) : base(message) { }
    }

    public class IllegalArgumentException : System.Exception { }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        readonly string path;
        public File(string path) { this.path = path; }
        public override string ToString() => path;
    }
}

// Namespaces the app names in usings and calls nothing from.
namespace Java.Security { internal class Placeholder { } }
namespace Java.Interop { internal class Placeholder { } }

namespace Android.Runtime
{
    public interface IJavaObject { }

    public static class Extensions
    {
        /// <summary>
        /// A plain C# cast that throws InvalidCastException on a mismatch. Xamarin's JavaCast
        /// checks the Java type and can return a new wrapper of another managed type.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => (TResult)instance;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public ICollection<string> KeySet() => values.Keys.ToList();
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
    }

    public interface IBinder { }
    public class Binder : Java.Lang.Object, IBinder { }

    public static class Build
    {
        public static string Manufacturer => Phone.Manufacturer;
        public static string Model => Phone.Model;
        public static class VERSION
        {
            public static string Release => Phone.Release;
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.SdkInt;
        }
    }

    public enum BuildVersionCodes { M = 23 }

    public static class SystemClock
    {
        public static long ElapsedRealtime() => Phone.Clock;
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.ExternalStorage);
    }

    public enum WakeLockFlags { Full = 26 }

    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags flags, string tag)
        {
            var wakeLock = new WakeLock { Tag = tag };
            Phone.Record(Phone.WakeLocks, wakeLock);
            return wakeLock;
        }

        /// <summary>Reference-counted unless told otherwise: each Acquire needs its Release.</summary>
        public class WakeLock : Java.Lang.Object
        {
            public string Tag;
            public int Holds { get; private set; }
            bool counted = true;
            public bool IsHeld => Holds > 0;
            public void SetReferenceCounted(bool value) => counted = value;
            public void Acquire() => Holds = counted ? Holds + 1 : 1;
            public void Release()
            {
                if (counted && Holds == 0) throw new InvalidOperationException("WakeLock under-locked " + Tag);
                Holds = counted ? Holds - 1 : 0;
            }
        }
    }
}

namespace Android.Content
{
    public enum ActivityFlags { NewTask = 0x10000000, SingleTop = 0x20000000, ClearTop = 0x4000000 }
    public enum Bind { AutoCreate = 1 }

    public class ComponentName : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public class Intent : Java.Lang.Object
    {
        public Type ComponentType { get; private set; }
        public string Action { get; set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras { get; } = new Bundle();

        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { ComponentType = type; }
        public Intent SetClass(Context packageContext, Type type) { ComponentType = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, string value) { Extras.PutString(name, value); return this; }
        public string GetStringExtra(string name) => Extras.GetString(name);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity", PowerService = "power", NotificationService = "notification",
            AlarmService = "alarm", LayoutInflaterService = "layout_inflater", TelephonyService = "phone",
            ConnectivityService = "connectivity", LocationService = "location";

        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();

        public virtual Context ApplicationContext => Host.AppContext;
        public string PackageName => Phone.PackageName;
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public Res.Resources Resources { get; } = new Res.Resources();

        public Java.Lang.Object GetSystemService(string name)
        {
            if (name == LayoutInflaterService) return new Views.LayoutInflater(this);
            lock (systemServices)
            {
                if (!systemServices.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        ActivityService => new ActivityManager(),
                        PowerService => new PowerManager(),
                        NotificationService => new NotificationManager(),
                        AlarmService => new AlarmManager(),
                        TelephonyService => new Telephony.TelephonyManager(),
                        ConnectivityService => new Net.ConnectivityManager(),
                        LocationService => new Locations.LocationManager(),
                        _ => null
                    };
                    systemServices[name] = service;
                }
                return service;
            }
        }

        /// <summary>Creates the service when none runs (OnCreate), binds it (OnBind) and hands the binder on.</summary>
        public bool BindService(Intent service, IServiceConnection connection, Bind flags)
        {
            var running = Host.Services.FirstOrDefault(s => s.GetType() == service.ComponentType);
            if (running == null)
            {
                // The flags are ignored, and a missing service is always created.
                // OnServiceConnected then runs before BindService returns, whereas Android
                // connects later on the main thread.
                running = (Service)Activator.CreateInstance(service.ComponentType);
                Host.Services.Add(running);
                running.OnCreate();
            }
            Host.Bindings.Add((connection, running));
            var binder = running.OnBind(service);
            connection.OnServiceConnected(new ComponentName { PackageName = Phone.PackageName }, binder);
            return true;
        }

        /// <summary>Releases every binding of the connection; the last unbind destroys the service.</summary>
        public void UnbindService(IServiceConnection connection)
        {
            var binding = Host.Bindings.FirstOrDefault(b => b.connection == connection);
            // Throws System.ArgumentException here, where Android throws IllegalArgumentException.
            if (binding.service == null) throw new ArgumentException("Service not registered");
            Host.Bindings.RemoveAll(b => b.connection == connection);
            if (!Host.Bindings.Any(b => b.service == binding.service))
            {
                Host.Services.Remove(binding.service);
                binding.service.OnDestroy();
            }
        }
    }

    public class ContextWrapper : Context { }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName, VersionName;
        public int VersionCode;
        public long LastUpdateTime;
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // Android throws PackageManager.NameNotFoundException here. This stub throws
            // InvalidOperationException and always reports LastUpdateTime as 0.
            if (packageName != Phone.PackageName) throw new InvalidOperationException("NameNotFoundException: " + packageName);
            return new PackageInfo { PackageName = Phone.PackageName, VersionName = Phone.VersionName, VersionCode = Phone.VersionCode, LastUpdateTime = 0 };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Util.DisplayMetrics DisplayMetrics => new Util.DisplayMetrics { HeightPixels = Phone.HeightPixels, WidthPixels = Phone.WidthPixels, Density = Phone.Density };
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int HeightPixels, WidthPixels;
        public float Density;
    }
}
