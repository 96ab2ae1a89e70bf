// Stand-in for Mono.Android's Android.App: activities, services, notifications, alarms,
// pending intents and dialogs, acting on the device state in StandIn.Phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context => Host.AppContext;
        /// <summary>
        /// Always null in this stub, unlike Xamarin.Android, which gives a context that posts to
        /// the main thread.
        /// </summary>
        public static System.Threading.SynchronizationContext SynchronizationContext => null;
        internal class AppContextImpl : ContextWrapper
        {
            public override Context ApplicationContext => this;
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        public Graphics.Drawables.Drawable Icon { get; private set; }
        public void SetIcon(Graphics.Drawables.Drawable icon) => Icon = icon;
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; internal set; }
        public bool IsTaskRoot { get; internal set; }
        public bool IsFinishing { get; internal set; }
        public bool Resumed { get; private set; }
        /// <summary>
        /// Fixed at 1 here, whereas Android gives each task its own id.
        /// </summary>
        public int TaskId => 1;
        public ActionBar ActionBar { get; } = new ActionBar();

        public void Finish() => IsFinishing = true;
        public void StartActivity(Type type) => Host.StartActivity(type, new Intent(this, type));
        /// <summary>
        /// Runs the action at once on the calling thread, unlike Android, which posts it to the UI
        /// thread when called from another thread.
        /// </summary>
        public void RunOnUiThread(Action action) => action();

        /// <summary>The device answers at once with its current answer.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // On both paths the result arrives before RequestPermissions returns, unlike Android,
            // which delivers it later on the UI thread once the request is answered.
            if (Phone.PermissionDialogShowing)
            {
                OnRequestPermissionsResult(requestCode, new string[0], new Content.PM.Permission[0]);
                return;
            }
            var results = permissions.Select(p =>
            {
                if (Phone.GrantOnRequest) lock (Phone.Sync) Phone.Granted.Add(p);
                return Phone.Granted.Contains(p) ? Content.PM.Permission.Granted : Content.PM.Permission.Denied;
            }).ToArray();
            OnRequestPermissionsResult(requestCode, permissions, results);
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnResume() => Resumed = true;
        protected internal virtual void OnPause() => Resumed = false;
        protected internal virtual void OnDestroy() => Resumed = false;
        protected virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnSaveInstanceState(Bundle outState) { }
        protected internal virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }
        internal void DeliverNewIntent(Intent intent) { Intent = intent; OnNewIntent(intent); }
    }

    public enum StartCommandResult { Sticky = 1 }
    [Flags] public enum StartCommandFlags { None = 0 }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>The app's task once started; with none of its activities alive it has no top activity.</summary>
        public IList<AppTask> AppTasks => Phone.TaskInRecents
            ? new List<AppTask> { new AppTask { TaskInfo = new RecentTaskInfo { TopActivity = Host.Activities.Any(a => !a.IsFinishing) ? new ComponentName { PackageName = Phone.PackageName } : null } } }
            : new List<AppTask>();

        public void GetMemoryInfo(MemoryInfo info)
        {
            info.TotalMem = Phone.TotalMem;
            info.AvailMem = Phone.AvailMem;
            info.Threshold = Phone.Threshold;
            info.LowMemory = Phone.AvailMem <= Phone.Threshold;
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long TotalMem, AvailMem, Threshold;
            public bool LowMemory;
        }

        public class AppTask : Java.Lang.Object
        {
            public RecentTaskInfo TaskInfo { get; internal set; }
        }

        public class RecentTaskInfo : Java.Lang.Object
        {
            public ComponentName TopActivity { get; internal set; }
        }
    }

    [Flags] public enum PendingIntentFlags { UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000 }

    /// <summary>Same kind, request code and target give the same PendingIntent, as on Android.</summary>
    public class PendingIntent : Java.Lang.Object
    {
        static readonly List<PendingIntent> issued = new List<PendingIntent>();
        public bool IsActivity { get; private set; }
        public int RequestCode { get; private set; }
        public Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);

        static PendingIntent Get(bool activity, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (issued)
            {
                var same = issued.FirstOrDefault(p => p.IsActivity == activity && p.RequestCode == requestCode && p.Intent.ComponentType == intent.ComponentType && p.Intent.Action == intent.Action);
                if (same != null && (flags & PendingIntentFlags.CancelCurrent) == 0)
                {
                    // The new intent always replaces the stored one, even without UpdateCurrent.
                    // Android keeps the old extras unless UpdateCurrent is set.
                    same.Intent = intent;
                    return same;
                }
                if (same != null) issued.Remove(same);
                var created = new PendingIntent { IsActivity = activity, RequestCode = requestCode, Intent = intent };
                issued.Add(created);
                return created;
            }
        }

        public void Send()
        {
            // An activity intent whose target is not an Activity is silently dropped.
            if (IsActivity && typeof(Activity).IsAssignableFrom(Intent.ComponentType)) Host.StartActivity(Intent.ComponentType, Intent);
            else if (!IsActivity) Host.SendBroadcast(Intent);
        }
    }

    public enum NotificationPriority { High = 1, Max = 2 }
    public enum NotificationVisibility { Public = 1 }

    public class Notification : Java.Lang.Object
    {
        public string Title, Text, BigText, BigTitle;
        public PendingIntent ContentIntent;
        public int SmallIcon, Priority, Visibility;
        public Graphics.Bitmap LargeIcon;
        public bool AutoCancel;
        public long When;
        public long[] Vibrate;
        public int LightsArgb;
        public Net.Uri Sound;

        public class Builder : NotificationBuilder<Builder>
        {
            public Builder(Context context) { }
        }
    }

    /// <summary>The calls of Notification.Builder and NotificationCompat.Builder.</summary>
    public abstract class NotificationBuilder<TSelf> where TSelf : NotificationBuilder<TSelf>
    {
        protected readonly Notification notification = new Notification();
        TSelf Set(Action<Notification> set) { set(notification); return (TSelf)this; }
        public TSelf SetContentIntent(PendingIntent intent) => Set(n => n.ContentIntent = intent);
        public TSelf SetContentTitle(string title) => Set(n => n.Title = title);
        public TSelf SetContentText(string text) => Set(n => n.Text = text);
        public TSelf SetSmallIcon(int icon) => Set(n => n.SmallIcon = icon);
        public TSelf SetLargeIcon(Graphics.Bitmap icon) => Set(n => n.LargeIcon = icon);
        public TSelf SetVibrate(long[] pattern) => Set(n => n.Vibrate = pattern);
        /// <summary>
        /// Only the colour is kept. The on and off durations that Android uses to blink the light
        /// are ignored.
        /// </summary>
        public TSelf SetLights(int argb, int onMs, int offMs) => Set(n => n.LightsArgb = argb);
        public TSelf SetAutoCancel(bool autoCancel) => Set(n => n.AutoCancel = autoCancel);
        public TSelf SetSound(Net.Uri sound) => Set(n => n.Sound = sound);
        public TSelf SetPriority(int priority) => Set(n => n.Priority = priority);
        public TSelf SetVisibility(int visibility) => Set(n => n.Visibility = visibility);
        public TSelf SetWhen(long when) => Set(n => n.When = when);
        public Notification Build() => notification;
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification) { lock (Phone.Sync) Phone.Notifications[id] = notification; }
        public void Cancel(int id) { lock (Phone.Sync) Phone.Notifications.Remove(id); }
    }

    public enum AlarmType { ElapsedRealtimeWakeup = 2 }

    public class AlarmManager : Java.Lang.Object
    {
        /// <summary>Setting an alarm for a PendingIntent replaces its earlier alarm.</summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (Phone.Sync)
            {
                Phone.Alarms.RemoveAll(a => a.Operation == operation);
                Phone.Alarms.Add(new Alarm { Type = type, TriggerAt = triggerAtMillis, Operation = operation });
            }
        }

        public void Cancel(PendingIntent operation) { lock (Phone.Sync) Phone.Alarms.RemoveAll(a => a.Operation == operation); }
    }

    public class Window : Java.Lang.Object
    {
        public Context Context { get; internal set; }
    }

    public class Dialog : Java.Lang.Object
    {
        public Window Window { get; }
        public int Theme { get; }
        public string Title, Message;
        public Views.View ContentView { get; private set; }
        public bool Cancelable = true, CanceledOnTouchOutside = true, IsShowing;

        public Dialog(Context context) : this(context, 0) { }
        public Dialog(Context context, int theme) { Window = new Window { Context = context }; Theme = theme; }
        public void SetContentView(Views.View view) => ContentView = view;
        public void SetCancelable(bool value) => Cancelable = value;
        public void SetCanceledOnTouchOutside(bool value) => CanceledOnTouchOutside = value;
        public void Show() { IsShowing = true; Phone.Record(Phone.Dialogs, this); }
        public void Hide() => IsShowing = false;
        public virtual void Dismiss() { IsShowing = false; lock (Phone.Sync) Phone.Dialogs.Remove(this); }
    }

    public class ProgressDialog : Dialog
    {
        ProgressDialog(Context context) : base(context) { }
        /// <summary>
        /// The indeterminate flag is ignored here.
        /// </summary>
        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var dialog = new ProgressDialog(context) { Title = title, Message = message, Cancelable = cancelable };
            dialog.Show();
            return dialog;
        }
    }

    /// <summary>The user turns the wheels (OnTimeChanged) and then taps Set.</summary>
    public class TimePickerDialog : Dialog
    {
        readonly EventHandler<TimeSetEventArgs> callBack;
        public int Hour { get; private set; }
        public int Minute { get; private set; }

        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            this.callBack = callBack;
            Hour = hourOfDay;
            Minute = minute;
        }

        /// <summary>
        /// In this stub the Set button reports the last values given here. Android's dialog instead
        /// reads the hour and minute from its TimePicker widget when Set is tapped.
        /// </summary>
        public virtual void OnTimeChanged(Widget.TimePicker view, int hourOfDay, int minute) { Hour = hourOfDay; Minute = minute; }

        /// <summary>The Set button.</summary>
        public void ClickSet()
        {
            callBack?.Invoke(this, new TimeSetEventArgs(Hour, Minute));
            Dismiss();
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }
}
