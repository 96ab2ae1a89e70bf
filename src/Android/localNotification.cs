/*
 * Implements ILocalNotification for Android and is registered with the Xamarin.Forms
 * DependencyService. jobReceivedNotification posts a high-priority notification with id 1133 at
 * once. The other methods schedule AlarmManager broadcasts to AlarmReceiver carrying "message" and
 * "title" extras, each taking its request code from the static messageCounter, which is advanced
 * after every use so no two alarms share an intent. Reminders are tracked by type in
 * localNotificationList, which the cancel, clean and lookup methods read; sendLocalNotification
 * alarms are not tracked.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Xamarin.Forms;
using DriverNavigationApp;
using DriverNavigationApp.Views;
using DriverNavigationApp.AppService;
using DriverNavigationApp.Models;
using DriverNavigationApp.Interfaces;
using driverNavigationApp.Android.Services.LocalNotificationTimer;
using AndroidNotification = Android.Support.V4.App.NotificationCompat;
using static Android.Support.V4.App.NotificationCompat;
using Xamarin;

[assembly: Xamarin.Forms.Dependency(typeof(driverNavigationApp.Android.localNotification))]

namespace driverNavigationApp.Android
{
    public class localNotification : ILocalNotification
    {
        public static int notificationNumber = 1005;
        /// <summary>
        /// The next alarm's request code, shared by all instances so that no two alarms share a
        /// PendingIntent.
        /// </summary>
        public static int messageCounter;
        /// <summary>
        /// Static, so the last manager and builder used for notification 1133 stay reachable from
        /// any instance; both are reassigned on each jobReceivedNotification.
        /// </summary>
        public static NotificationManager notificationManager { get; set; }
        public static AndroidNotification.Builder processBuilder { get; set; }
        /// <summary>
        /// Maps a type key to the latest PendingIntent scheduled for it. It is per instance, so
        /// cancels and lookups only see alarms scheduled through the same instance.
        /// </summary>
        public Dictionary<string, PendingIntent> localNotificationList = new Dictionary<string, PendingIntent>();
        public localNotification(){}


        public void AutoDetectionStartCounterService(string r) { 
        }
        public void jobReceivedNotification(string r, string t, string y, double u) { }

        /// <summary>
        /// Posts notification 1133 right away; a second call replaces the one shown instead of
        /// adding another. The title is the job-start text followed by App.jobID.
        /// </summary>
        public void jobReceivedNotification(string fromWhere, string AlertBody, double SendNotificationSeconds)
        {
            Intent mainIntent = new Intent(Forms.Context, typeof(MainActivity));
            // SingleTop with ClearTop brings back the running MainActivity, which then receives
            // the tap through OnNewIntent.
            mainIntent.SetFlags(ActivityFlags.SingleTop |
            ActivityFlags.ClearTop);
            // Request code 1001 with UpdateCurrent reuses one PendingIntent for every call.
            PendingIntent contentIntent = PendingIntent.GetActivity(Forms.Context, 1001, mainIntent, PendingIntentFlags.UpdateCurrent);
            // The vibration pattern is delay, on, off in milliseconds, so it waits one second and
            // then vibrates for one second; the red light blinks three seconds on and three off
            // where the device supports it.
            processBuilder = new AndroidNotification.Builder(Forms.Context)
                   .SetAutoCancel(true)
                   .SetContentIntent(contentIntent)
                   .SetPriority((int)NotificationPriority.High)
                   .SetVisibility((int)NotificationVisibility.Public)
                   .SetWhen(0)
                   .SetSmallIcon(Resource.Drawable.app_icon_onewhite)
                   .SetLargeIcon(BitmapFactory.DecodeResource(Forms.Context.Resources, Resource.Drawable.android_driver))
                   .SetContentTitle(DriverNavigationApp.AppService.languageResourses.AppResources.locNotif_JobStrats + App.jobID)
                   .SetContentText(AlertBody)
                   .SetVibrate(new long[] { 1000, 1000, 1000 })
                   .SetLights(global::Android.Graphics.Color.Red, 3000, 3000)
                   .SetStyle(new AndroidNotification.BigTextStyle()
                        .BigText(AlertBody)
                        .SetBigContentTitle(DriverNavigationApp.AppService.languageResourses.AppResources.locNotif_JobStrats + App.jobID));
            notificationManager = (NotificationManager)Forms.Context.GetSystemService(Context.NotificationService);
            notificationManager.Notify(1133, processBuilder.Build());
        }
        /// <summary>
        /// Schedules the broadcast at the current elapsed time, so AlarmReceiver gets it at once,
        /// with fromWhere as the title. It is not added to localNotificationList, so it cannot be
        /// cancelled by type.
        /// </summary>
        public void sendLocalNotification(string fromWhere, string AlertBody, double SendNotificationSeconds)
        {
            Intent notificationIntent = new Intent(Forms.Context, typeof(AlarmReceiver));
            notificationIntent.PutExtra("message", AlertBody);
            notificationIntent.PutExtra("title", fromWhere);
            PendingIntent pIntent = PendingIntent.GetBroadcast(Forms.Context, messageCounter, notificationIntent, PendingIntentFlags.UpdateCurrent);
            AlarmManager alarmManager = (AlarmManager)Forms.Context.GetSystemService(Context.AlarmService);
            alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime(), pIntent);
            // Advanced after scheduling so the next call gets a new request code and does not
            // overwrite this alarm's extras through UpdateCurrent.
            messageCounter++;
        }
        /// <summary>
        /// Schedules a reminder SendNotificationSeconds from now and tracks it under type: 90
        /// seconds sets the alarm at ElapsedRealtime plus 90000 ms. ElapsedRealtimeWakeup counts
        /// time spent asleep and wakes the device to deliver it.
        /// </summary>
        public void driverReminderNotification(string title, string alertBody, double SendNotificationSeconds, string type)
        {
            Intent notificationIntent = new Intent(Forms.Context, typeof(AlarmReceiver));
            notificationIntent.PutExtra("message", alertBody);
            notificationIntent.PutExtra("title", title);
            PendingIntent pIntent = PendingIntent.GetBroadcast(Forms.Context, messageCounter, notificationIntent, PendingIntentFlags.UpdateCurrent);
            AlarmManager alarmManager = (AlarmManager)Forms.Context.GetSystemService(Context.AlarmService);
            // SendNotificationSeconds is in seconds and ElapsedRealtime in milliseconds.
            alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + (long)(SendNotificationSeconds * 1000), pIntent);
            // A type already scheduled is replaced, and its alarm cancelled.
            if (localNotificationList.ContainsKey(type))
            {
                alarmManager.Cancel(localNotificationList[type]);
            }
            localNotificationList[type] = pIntent;
            messageCounter++;
        }
        /// <summary>
        /// Cancels the alarm for key on the main thread but keeps the entry, so chekIfKeyExist
        /// still reports it afterwards. Null, empty or unknown keys do nothing. The try covers only
        /// the lookup and the posting; the cancel itself runs later.
        /// </summary>
        public void cancelDriverReminderNotification(string key)
        {
            try
            {
                if (!string.IsNullOrEmpty(key))
                {
                    if (localNotificationList.ContainsKey(key))
                    {
                        PendingIntent notification = localNotificationList[key];
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            AlarmManager alarmManager = (AlarmManager)Forms.Context.GetSystemService("alarm");
                            if (notification != null)
                            {
                                alarmManager.Cancel(notification);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                    { "FileName", "LocalNotification.cs" },
                    { "Where", "cancelDriverReminderNotification" },
                    { "Issue", ex.Message },
                    { "Source", ex.Source }
                };

                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Cancels every tracked alarm. The request-code counter runs on, so a later alarm never
        /// shares a PendingIntent with one whose cancel is still queued.
        /// </summary>
        public void cleanNotificationList()
        {
            // Each cancel is queued on the main thread and captures its own record, so the list
            // can be cleared at once while the cancels run later.
            foreach (KeyValuePair<string, PendingIntent> record in localNotificationList)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlarmManager alarmManager = (AlarmManager)Forms.Context.GetSystemService("alarm");
                    alarmManager.Cancel(record.Value);
                });
            }
            localNotificationList.Clear();
        }

        /// <summary>
        /// Stops tracking key without cancelling its alarm; a missing key is ignored.
        /// </summary>
        public void cleanLastNotification(string key)
        {
            if (localNotificationList.Count != 0)
            {
                localNotificationList.Remove(key);
            }
        }
        /// <summary>
        /// Schedules each entry as driverReminderNotification does, each with its own request code;
        /// an empty list does nothing.
        /// </summary>
        public void AddListOfNotifications(List<notificationBody> notificationList)
        {
            foreach (var notification in notificationList)
            {
                Intent notificationIntent = new Intent(Forms.Context, typeof(AlarmReceiver));
                notificationIntent.PutExtra("message", notification.alertBody);
                notificationIntent.PutExtra("title", notification.title);
                PendingIntent pIntent = PendingIntent.GetBroadcast(Forms.Context, messageCounter, notificationIntent, PendingIntentFlags.UpdateCurrent);
                AlarmManager alarmManager = (AlarmManager)Forms.Context.GetSystemService("alarm");
                // Fractional seconds are kept: 2.7 gives 2700 ms.
                alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + (long)(notification.SendNotificationSeconds * 1000), pIntent);
                // A duplicate type in the batch, or one already tracked, replaces the tracked
                // intent and cancels its alarm.
                if (localNotificationList.ContainsKey(notification.type))
                {
                    alarmManager.Cancel(localNotificationList[notification.type]);
                }
                localNotificationList[notification.type] = pIntent;
                messageCounter++;
            }
        }

        /// <summary>
        /// Same as one step of AddListOfNotifications, but a duplicate type replaces the tracked
        /// intent, and cancels its alarm, instead of throwing.
        /// </summary>
        public void addNotificationToAlarm(notificationBody notification) {
            Intent notificationIntent = new Intent(Forms.Context, typeof(AlarmReceiver));
            notificationIntent.PutExtra("message", notification.alertBody);
            notificationIntent.PutExtra("title", notification.title);
            PendingIntent pIntent = PendingIntent.GetBroadcast(Forms.Context, messageCounter, notificationIntent, PendingIntentFlags.UpdateCurrent);
            AlarmManager alarmManager = (AlarmManager)Forms.Context.GetSystemService("alarm");
            alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + (long)(notification.SendNotificationSeconds * 1000), pIntent);
            if (localNotificationList.ContainsKey(notification.type))
            {
                // The replaced intent has an older request code, so cancelling it leaves the new alarm.
                alarmManager.Cancel(localNotificationList[notification.type]);
                localNotificationList[notification.type] = pIntent;
            }
            else
            {
                localNotificationList.Add(notification.type, pIntent);
            }
            messageCounter++;
        }
        /// <summary>
        /// True while a type is tracked, which still holds after cancelDriverReminderNotification,
        /// until cleanLastNotification or cleanNotificationList removes it.
        /// </summary>
        public bool chekIfKeyExist(string key)
        {
            if (localNotificationList.ContainsKey(key))
            {
                return true;
            }
            else { return false; }
        }
    }
}
