/*
 * Receives push-service broadcasts and turns them into app actions. The receiver class declares
 * which broadcasts reach the app and supplies the sender IDs, and the base library routes those
 * broadcasts to GcmService. On registration, the service stores the first token in the app
 * database. When a token already exists, it instead asks MainActivity about the install and may
 * resend the registration details to the server. On a message, it posts a generic notification if
 * no app task is open. Otherwise it dispatches each extra by key to App, PushConstants,
 * DecodeMessage or a local notification, logging through the IReadFiles service.
 */
using System;
using Gcm.Client;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Util;
using Android.Support.V4.App;
using Android.Graphics;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.AppService;
using DriverNavigationApp;
using driverNavigationApp.Android.Services.Push;
using System.Timers;
using System.Diagnostics;
using System.Collections.Generic;
using DriverNavigationApp.Models;
using Xamarin.Forms;

namespace driverNavigationApp.Android
{
    /// <summary>
    /// Broadcasts are delivered only from senders holding the SEND permission. The filters below
    /// cover incoming messages, registration results, retries and device boot.
    /// </summary>
    [BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { "com.google.android.gcm.intent.RETRY" }, Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED"})]
    public class GcmBroadcastReceiver : GcmBroadcastReceiverBase<GcmService>
    {
        // Sender IDs shared with GcmService, which passes them to its base class when registering
        // with the push service.
        public static string[] SENDER_IDS = new string[] { "YOUR_GCM_SENDER_ID" };

        public GcmBroadcastReceiver()
        {

        }

    }



    [Service]
    public class GcmService : GcmServiceBase
    {
        public GcmService() : base(GcmBroadcastReceiver.SENDER_IDS)
        {

        }

        /// <summary>
        /// Called with the id issued by the push service. Only the else branch writes the token
        /// table; the other branch leaves the database as it is. Exceptions are reported to
        /// Insights as warnings and are not rethrown, so a failure here never escapes the callback.
        /// </summary>
        protected override void OnRegistered(Context context, string registrationId)
        {
            Console.WriteLine("my registration ID: " + registrationId);
            // Send Device ID with registration ID to server
            try
            {
                // A stored row means the device registered before, so the new id goes to
                // MainActivity.updatedApkInstall instead of being inserted.
                if (App.Database.GetAndroidToken() != null)
                {
                    DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + " +++++++ DBToken is not empty. Will check if new install => ");
                    // A true result leads to resending the registration details; false skips the
                    // server update entirely.
                    if (MainActivity.updatedApkInstall(registrationId))
                    {
                        DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + " +++++++ DBToken is not empty. Will check if new install => OK");

                        DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + " +++++++ Will send update to the server =>");
                        new SendHttpRequest().resendRegistrationDetails();
                        DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + " +++++++ Will send update to the server => OK");
                    }
                }
                else {

                    // For INSERT initial AndroidToken
                    androidToken value = new androidToken();
                    // The first token is saved with id 0 and is also copied to App.PushToken.
                    value.id = 0;
                    value.Token = registrationId;
                    App.Database.SaveAndroidToken(value);
                    App.PushToken = registrationId;
                    DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + " +++++++ Very first time login  DBtoken is empty => Saving new token to DB ");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                var insights = new System.Collections.Generic.Dictionary<string, string>{
                            { "FileName", "GcmBroadcastReceiver.cs" },
                            { "Where", "OnRegistered" },
                            { "Issue", ex.Message }
                        };
                Xamarin.Insights.Report(ex, insights, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Unregistration is only written to the console; the stored token stays in the database.
        /// </summary>
        protected override void OnUnRegistered(Context context, string registrationId)
        {
            Console.WriteLine("App no longer wants notifications " + registrationId);

        }

        /// <summary>
        /// Handles a push message. When no task of this app is open, the payload is not processed
        /// at all: a fixed notification is posted and the method returns. Otherwise each extra is
        /// dispatched by key, and unrecognized keys are only printed.
        /// </summary>
        protected override void OnMessage(Context context, Intent intent)
        {
            // Handling received push notification
            IList<global::Android.App.ActivityManager.AppTask> appTasks = ((global::Android.App.ActivityManager)context.GetSystemService(Context.ActivityService)).AppTasks;

            bool isAppTaskRunning = false;
            foreach (var task in appTasks)
            {
                // A task with no running activity has no top activity, and one removed while the
                // list is read throws on TaskInfo; neither shows this app.
                try
                {
                    // A task counts when its top activity belongs to this package, and one match
                    // is enough.
                    if (task.TaskInfo.TopActivity?.PackageName == context.ApplicationContext.PackageName)
                    {
                        isAppTaskRunning = true;
                    }
                }
                catch (Java.Lang.IllegalArgumentException)
                {
                }
            }
            if (!isAppTaskRunning)
            {
                // NewTask is needed because the activity is started from a notification rather
                // than from an activity.
                Intent mainIntent = new Intent(context, typeof(MainActivity));
                mainIntent.SetFlags(ActivityFlags.NewTask);
                // Request code 1001 with UpdateCurrent reuses one pending intent and replaces its
                // extras on each post.
                PendingIntent pendingIntent = PendingIntent.GetActivity(context, 1001, mainIntent, PendingIntentFlags.UpdateCurrent);
                // The vibration pattern waits 1000 ms, vibrates 1000 ms, then pauses 1000 ms. The
                // red light blinks 3000 ms on and 3000 ms off.
                Notification notification = new Notification.Builder(context)
                    .SetContentIntent(pendingIntent)
                    .SetContentTitle("Status change received")
                    .SetContentText("Please open the app to check the details")
                    .SetSmallIcon(Resource.Drawable.stat_notify_element)
                    .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.bg12))
                    .SetVibrate(new long[] { 1000, 1000, 1000 })
                    .SetLights(global::Android.Graphics.Color.Red, 3000, 3000)
                    .Build();
                // The manager comes from the service's own context. The fixed id 1253 makes each
                // new message replace the previous notification instead of stacking.
                var notManager = GetSystemService(NotificationService) as NotificationManager;
                notManager.Notify(1253, notification);
                return;
            }

            try
            {
                
                DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + "OnMessage invoked");

                if (intent != null && intent.Extras != null)
                {
                    // Keys are handled independently, so one intent may trigger several actions. A
                    // null value makes the ToString call below throw, which ends the loop, skips
                    // the remaining keys and lands in the catch.
                    foreach (string key in intent.Extras.KeySet())
                    {
                        Console.WriteLine("Key: {0}, Value: {1}", key, intent.Extras.Get(key).ToString());
                        //settings for register
                        if (key.Equals("Reg"))
                        {
                            if (!(intent.Extras.Get(key).Equals(null)))
                            {
                                // Reg and MSG values both go to App.receivePushNotificationPin as
                                // text.
                                DriverNavigationApp.App.receivePushNotificationPin(intent.Extras.Get(key).ToString());
                            }
                        }
                        else if (key.Equals("MSG"))
                        {
                            //settings for echo/test
                            String messageBack = intent.Extras.Get(key).ToString();
                            if (!messageBack.Equals(null))
                            {
                                DriverNavigationApp.App.receivePushNotificationPin(messageBack);
                            }
                        }
                        else if (key.Equals("PMSG"))
                        {
                            //settings for jobData, trackingIntervals, signOff commands
                            String messageBack = intent.Extras.Get(key).ToString();
                            // An empty PMSG value is ignored.
                            if (messageBack.Length > 0)
                            {
                                // Holding DecodeMessage.jobProcessLock serializes InternalPush
                                // with any other code that locks the same object.
                                lock (DecodeMessage.jobProcessLock)
                                {
                                    PushConstants.InternalPush(messageBack);
                                }
                            }

                        }
                        else if (key.Equals("TMSG"))
                        {
                            //settings for status change only
                            String messageBack = intent.Extras.Get(key).ToString();
                            if (messageBack.Length > 0)
                            {
                                System.Console.WriteLine("msg: " + messageBack);

                                // TMSG text is shown as a local notification titled "Message: ".
                                new localNotification().sendLocalNotification("Message: ", messageBack, 1);

                            }


                        }
                        else if (key.Equals("Control"))
                        {
                            //all messages in new structured interface
                            System.Console.WriteLine("control");
                            String messageBack = intent.Extras.Get(key).ToString();
                            DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + "+++++Control received +++++++++" + messageBack);
                            // Control values are decoded without the emptiness check or the job
                            // lock used for PMSG.
                            new DecodeMessage().decodeMessageStructured(messageBack);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Failures are only written to the local log, one record per exception property,
                // and are not rethrown.
                DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + "OnMessage failed");
                DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + "OnMessage: " + ex.Message);
                DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + "OnMessage: " + ex.Data);
                DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + "OnMessage: " + ex.Source);
                DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + "OnMessage: " + ex.StackTrace);
                DependencyService.Get<IReadFiles>().addRecord("GcmBroadcastReceiver.cs" + "¦" + "OnMessage: " + ex.InnerException);
            }
        }

        /// <summary>
        /// Push-service errors are ignored.
        /// </summary>
        protected override void OnError(Context context, string errorId)
        {

        }
    }
}
