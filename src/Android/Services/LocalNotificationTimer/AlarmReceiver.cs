/*
 * Broadcast receiver that posts a local notification when an alarm intent arrives. The received
 * intent, retargeted to MainActivity, becomes the notification's tap action. Any error while
 * building or posting is written to the IReadFiles log and reported to Insights, then swallowed so
 * the receiver returns normally.
 */
using System;
using Android.Content;
using Android.App;
using driverNavigationApp.Android;
using Android.Media;
using Android.Runtime;

namespace driverNavigationApp.Android.Services.LocalNotificationTimer
{
    [BroadcastReceiver]
    public class AlarmReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Builds a notification from the "title" and "message" extras of the alarm intent. Tapping
        /// it opens MainActivity with that intent's extras.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                string message = intent.GetStringExtra("message");
                string title = intent.GetStringExtra("title");

                // SetClass changes the received intent in place and returns it, so its extras
                // travel to MainActivity. CancelCurrent cancels any existing matching pending
                // intent with request code 0 before this one is created.
                var contentIntent = PendingIntent.GetActivity(context, 0, intent.SetClass(context, typeof(MainActivity)), PendingIntentFlags.CancelCurrent);

                var manager = global::Android.Support.V4.App.NotificationManagerCompat.From(context);

                global::Android.Net.Uri alarmSound = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

                // AutoCancel removes the notification once it is tapped.
                global::Android.App.Notification notification = new global::Android.Support.V4.App.NotificationCompat.Builder(context)
                    .SetAutoCancel(true)
                    .SetSound(alarmSound)
                    .SetPriority((int)NotificationPriority.High)
                    .SetSmallIcon(Resource.Drawable.Icon)
                    .SetLargeIcon(global::Android.Graphics.BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.mainLogo))
                    .SetContentTitle(title)
                    .SetContentText(message)
                    .SetContentIntent(contentIntent)
                    .Build();
                NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                // Because the id is fixed at 0, each new alarm replaces the previous notification
                // instead of adding another.
                notificationManager.Notify(0, notification);
            }
            catch (Exception ex)
            {
                // The message, stack trace, source and inner exception go into the log as four
                // separate records.
                Xamarin.Forms.DependencyService.Get<DriverNavigationApp.Interfaces.IReadFiles>().addRecord("AlarmReceiver.cs¦Alarm broadcast receiver: " + ex.Message);
                Xamarin.Forms.DependencyService.Get<DriverNavigationApp.Interfaces.IReadFiles>().addRecord("AlarmReceiver.cs¦Alarm broadcast receiver: " + ex.StackTrace);
                Xamarin.Forms.DependencyService.Get<DriverNavigationApp.Interfaces.IReadFiles>().addRecord("AlarmReceiver.cs¦Alarm broadcast receiver: " + ex.Source);
                Xamarin.Forms.DependencyService.Get<DriverNavigationApp.Interfaces.IReadFiles>().addRecord("AlarmReceiver.cs¦Alarm broadcast receiver: " + ex.InnerException);
                Xamarin.Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string>
                {
                    { "FileName", "AlarmReceiver.cs" },
                    { "Where", "Alarm broadcast receiver" },
                    { "Issue", ex.Message }
                }, Xamarin.Insights.Severity.Warning);
            }
        }

    }
}
