/*
 * Holds three string constants for push settings, plus InternalPush, which shows a message as a
 * local notification titled "Navigator Update". Tapping the notification opens MainActivity only
 * when App.status isn't "Active".
 */
using System;
using System.Linq;
using Android.App;
using Xamarin.Forms;
using Android.Content;
using Android.Net;
using Android.Media;
using driverNavigationApp.Android;
using Android.Gms.Gcm.Iid;
using Android.Gms.Gcm;
using Android.Gms.Common;
using Xamarin.Forms.Internals;
using Android.Util;

namespace driverNavigationApp.Android.Services.Push
{
    public class PushConstants
    {
        public const string SenderID = "<sender id here>";
        public const string ConnectionString = "<cs here>";
        public const string NotificationHubPath = "<name here>";
        public static void InternalPush(string msg)
        {
            var resultIntent = new Intent(Forms.Context, typeof(MainActivity));
            // ClearTop with SingleTop brings an existing MainActivity to the front instead of
            // stacking a new instance on top.
            resultIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            global::Android.Net.Uri alarmSound = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

            // UpdateCurrent keeps one pending intent for request code 1001 and refreshes its
            // extras on each call.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Xamarin.Forms.Forms.Context, 1001, resultIntent, PendingIntentFlags.UpdateCurrent);

            var builder = new global::Android.Support.V4.App.NotificationCompat.Builder(Xamarin.Forms.Forms.Context)
            .SetAutoCancel(true)
            .SetSound(alarmSound)
            .SetPriority((int)NotificationPriority.Max)
            .SetVisibility((int)NotificationVisibility.Public)
            .SetWhen(0)
            .SetSmallIcon(Resource.Drawable.Icon)
            .SetLargeIcon(global::Android.Graphics.BitmapFactory.DecodeResource(Xamarin.Forms.Forms.Context.Resources, Resource.Drawable.mainLogo))
            .SetContentTitle("Navigator Update")
            .SetContentText(msg);
            // While the app status is "Active", the notification gets no content intent, so
            // tapping it opens nothing.
            if (!DriverNavigationApp.App.status.Equals("Active"))
            {
                builder.SetContentIntent(pendingIntent);
            }
            // With a fixed id, each message replaces the previous notification instead of adding
            // another.
            int notificationId = 1000;
            NotificationManager notificationManager = (NotificationManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.NotificationService);
            notificationManager.Notify(notificationId, builder.Build());
        }

    }
}
