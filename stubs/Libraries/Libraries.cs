// Stand-ins for Gcm.Client (with GCM's servers), AndroidHUD (the fork with a header, ShowJobReceived
// and setTimer), Plugin.Permissions and Xamarin.Insights.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using StandIn;

namespace Gcm.Client
{
    public static class GcmClient
    {
        internal const string RegistrationKey = "gcm.registration_id";
        static int issued;

        public static void CheckDevice(Context context)
        {
            if (!Phone.HasPlayServices) throw new InvalidOperationException("Device does not have package com.google.android.gsf");
        }

        /// <summary>The manifest must ask for the C2DM receive permission.</summary>
        public static void CheckManifest(Context context)
        {
            if (!Phone.ManifestPermissions.Contains("com.google.android.c2dm.permission.RECEIVE"))
                throw new InvalidOperationException("Application does not define permission com.google.android.c2dm.permission.RECEIVE");
        }

        public static string GetRegistrationId(Context context) => Phone.Preferences.TryGetValue(RegistrationKey, out var id) ? id : "";

        /// <summary>GCM answers with a REGISTRATION broadcast that carries a new registration id.</summary>
        public static void Register(Context context, params string[] senderIds)
        {
            // The REGISTRATION answer is broadcast through the host at once, before Register
            // returns, with no request to GCM, which answers asynchronously.
            var answer = new Intent("com.google.android.c2dm.intent.REGISTRATION");
            answer.PutExtra("registration_id", "gcm-" + Phone.PackageName + "-" + string.Join("-", senderIds) + "-" + ++issued);
            Host.SendBroadcast(answer);
        }
    }

    public abstract class GcmBroadcastReceiverBase<TService> : BroadcastReceiver where TService : GcmServiceBase, new()
    {
        /// <summary>
        /// A new TService is made and handles the intent right in this call, with no service
        /// started, while the library's receiver passes the intent on to the service through
        /// Android.
        /// </summary>
        public override void OnReceive(Context context, Intent intent) => new TService().Handle(context, intent);
    }

    public abstract class GcmServiceBase : Service
    {
        protected GcmServiceBase(params string[] senderIds) { }

        internal void Handle(Context context, Intent intent)
        {
            if (intent.Action == "com.google.android.c2dm.intent.REGISTRATION")
            {
                var error = intent.GetStringExtra("error");
                var id = intent.GetStringExtra("registration_id");
                if (error != null) OnError(context, error);
                else if (intent.GetStringExtra("unregistered") != null)
                {
                    Phone.Preferences.Remove(GcmClient.RegistrationKey);
                    OnUnRegistered(context, intent.GetStringExtra("unregistered"));
                }
                else
                {
                    Phone.Preferences[GcmClient.RegistrationKey] = id;
                    OnRegistered(context, id);
                }
            }
            else if (intent.Action == "com.google.android.c2dm.intent.RECEIVE")
                OnMessage(context, intent);
        }

        public override Android.OS.IBinder OnBind(Intent intent) => null;
        protected abstract void OnRegistered(Context context, string registrationId);
        protected abstract void OnUnRegistered(Context context, string registrationId);
        protected abstract void OnMessage(Context context, Intent intent);
        protected abstract void OnError(Context context, string errorId);
    }
}

namespace AndroidHUD
{
    public enum MaskType { None = 1, Clear, Black, Custom }

    /// <summary>Keeps what the HUD shows; a tap on it runs its click callback.</summary>
    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();
        readonly object sync = new object();
        public string Status { get; private set; }
        public string Header { get; private set; }
        public string Body { get; private set; }
        public int Progress { get; private set; }
        public int Timer { get; private set; }
        public string Kind { get; private set; }
        public bool IsShowing => CurrentDialog != null;
        public Dialog CurrentDialog { get; private set; }
        Action clickCallback;

        void Show(string kind, Context context, string status, string header, string body, int progress, Action click)
        {
            lock (sync)
            {
                Kind = kind; Status = status; Header = header; Body = body; Progress = progress;
                clickCallback = click;
                // The dialog is created but never shown, so what the HUD displays exists only in
                // the properties above, and Tap takes the place of a touch on it.
                if (CurrentDialog == null) CurrentDialog = new HudDialog(context, this);
            }
        }

        /// <summary>
        /// The mask, timeout, centering and cancel callback are ignored, so this HUD never closes
        /// itself when the timeout passes, as AndHUD does.
        /// </summary>
        public void Show(Context context, string status = null, string header = null, int progress = -1, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
            => Show("status", context, status, header, null, progress, clickCallback);

        public void ShowJobReceived(Context context, string status, string header, string body, int progress, MaskType maskType, TimeSpan? timeout, Action clickCallback)
            => Show("job", context, status, header, body, progress, clickCallback);

        public void ShowErrorWithStatus(Context context, string status, MaskType maskType, TimeSpan? timeout, Action clickCallback)
            => Show("error", context, status, null, null, -1, clickCallback);

        public void ShowSuccessWithStatus(Context context, string status, MaskType maskType, TimeSpan? timeout, Action clickCallback)
            => Show("success", context, status, null, null, -1, clickCallback);

        public void setTimer(int ms) => Timer = ms;

        /// <summary>A tap on the HUD.</summary>
        public void Tap() { Action click; lock (sync) click = clickCallback; click?.Invoke(); }

        public void Dismiss(Context context = null)
        {
            lock (sync)
            {
                Status = Header = Body = Kind = null;
                clickCallback = null;
                CurrentDialog = null;
            }
        }

        class HudDialog : Dialog
        {
            readonly AndHUD hud;
            public HudDialog(Context context, AndHUD hud) : base(context) { this.hud = hud; }
            public override void Dismiss() { base.Dismiss(); hud.Dismiss(); }
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Contacts, Location, Phone, Storage }
    public enum PermissionStatus { Denied, Granted, Unknown }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    /// <summary>Checks and requests the manifest permissions of a group through the device.</summary>
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
        const int RequestCode = 25;
        TaskCompletionSource<Dictionary<Permission, PermissionStatus>> pending;
        List<Permission> asked;

        static readonly Dictionary<Permission, string[]> groups = new Dictionary<Permission, string[]>
        {
            { Permission.Location, new[] { "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_COARSE_LOCATION" } },
            { Permission.Phone, new[] { "android.permission.READ_PHONE_STATE" } },
            { Permission.Contacts, new[] { "android.permission.READ_CONTACTS", "android.permission.WRITE_CONTACTS", "android.permission.GET_ACCOUNTS" } },
            { Permission.Storage, new[] { "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE" } },
        };

        static string[] Declared(Permission permission) =>
            groups.TryGetValue(permission, out var names) ? names.Where(Phone.ManifestPermissions.Contains).ToArray() : new string[0];

        static PermissionStatus Status(Permission permission)
        {
            var names = Declared(permission);
            if (names.Length == 0) return PermissionStatus.Unknown;
            return names.All(Phone.Granted.Contains) ? PermissionStatus.Granted : PermissionStatus.Denied;
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission));

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var names = permissions.SelectMany(Declared).Where(n => !Phone.Granted.Contains(n)).ToArray();
            if (names.Length == 0 || !(Xamarin.Forms.Forms.Context is Activity activity))
                return Task.FromResult(permissions.ToDictionary(p => p, Status));
            pending = new TaskCompletionSource<Dictionary<Permission, PermissionStatus>>();
            asked = permissions.ToList();
            var task = pending.Task;
            activity.RequestPermissions(names, RequestCode);
            return task;
        }

        /// <summary>The answer as Android gives it: a result for each permission named in it.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode != RequestCode || pending == null) return;
            var results = new Dictionary<Permission, PermissionStatus>();
            for (int i = 0; i < permissions.Length; i++)
            {
                var permission = groups.FirstOrDefault(g => g.Value.Contains(permissions[i])).Key;
                if (asked.Contains(permission) && !results.ContainsKey(permission))
                    results[permission] = grantResults[i] == Android.Content.PM.Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
            var done = pending;
            pending = null;
            done.TrySetResult(results);
        }
    }
}

namespace Xamarin
{
    /// <summary>Keeps the reports; nothing is sent.</summary>
    public static class Insights
    {
        public enum Severity { Warning, Error, Critical }
        public static string ApiKey { get; private set; }
        public static List<(Exception exception, IDictionary<string, string> attributes, Severity severity)> Reports { get; } = new List<(Exception, IDictionary<string, string>, Severity)>();

        public static void Initialize(string apiKey, Android.Content.Context context) => ApiKey = apiKey;

        public static void Report(Exception exception, IDictionary<string, string> attributes, Severity severity = Severity.Error)
        {
            lock (Reports) Reports.Add((exception, attributes, severity));
        }
    }
}
