/*
 * Hosts the Xamarin.Forms app as its Android activity and ties app-wide state to the activity
 * lifecycle. OnCreate initializes Forms, sets up a full wake lock and the screen size in dp, and
 * checks the GCM registration against the stored token, login row and app version. It then loads
 * the App and creates the shared sound players. OnCreate, OnPause, OnResume and OnDestroy set
 * App.status, which OnSaveInstanceState and OnRestoreInstanceState carry across recreation, and
 * OnPause and OnDestroy write App.appSettings back to the database. OnNewIntent turns notification
 * taps with POBAccepted, ArrivedAccepted or JobAccepted extras into server messages and clears
 * notification 1133.
 */
using System;
using System.Diagnostics;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using driverNavigationApp.Android.Services;
using DriverNavigationApp;
using DriverNavigationApp.AppService;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using DriverNavigationApp.Views;
using Gcm.Client;
using Java.Security;
using Android.Content;
using Android.Media;
using Plugin.Permissions;
using Xamarin.Forms;
using Plugin.Permissions.Abstractions;
using System.Collections.Generic;
using Xamarin;

namespace driverNavigationApp.Android
{
    [Activity(Label = "DriverNavigationApp", Theme = "@android:style/Theme.Material.Light.DarkActionBar", ScreenOrientation = ScreenOrientation.Portrait)]

    public class MainActivity : Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        private PowerManager.WakeLock wakeLock;

        /// <summary>
        /// Log writer for this activity; most entries carry a "MainActivity.cs¦" prefix naming
        /// their source.
        /// </summary>
        private Log writeLog = new Log();
        /// <summary>
        /// Tag for the full wake lock. It is acquired in OnResume and released in OnDestroy; it is
        /// not reference-counted, so one release frees it however often it was acquired.
        /// </summary>
        private string TAG = "com.ixnelio.DriverNavigationApp.WAKE_LOCK_TAG";
        private string session { get; set; }
        private string UniqueCode { get; set; }
        private string driverID { get; set; }
        private string dataPIN { get; set; }

        /// <summary>
        /// Static players are created once per OnCreate and shared with the rest of the app.
        /// Recreating the activity releases and replaces them.
        /// </summary>
        public static MediaPlayer _tickPlayer;
        public static MediaPlayer _disabled;
        public static MediaPlayer _enabledF;
        public static MediaPlayer _newJobF;
        public static MediaPlayer _pickUpF;
        public static MediaPlayer _arrived;
        public static MediaPlayer _Glass;
        public static MediaPlayer _newUpdate;
        public static MediaPlayer _arrivedAuto;
        public static MediaPlayer _missed;
        public static MediaPlayer _jobRemoved;
        public static MediaPlayer _msgFailed;
        public static MediaPlayer _pobAuto;
        public static MediaPlayer _swoosh;
        public static MediaPlayer _error;
        public static MediaPlayer _noteArrived;

        /// <summary>
        /// Not assigned in this class and may be null when a permission result arrives, which is
        /// why OnRequestPermissionsResult checks it before restarting GPS.
        /// </summary>
        public static locationService myService { get; set; }




        /// <summary>
        /// Forwards the result to the Permissions plugin first, so any request it is awaiting
        /// completes. It then restarts light GPS on the shared service when fine location is among
        /// the permissions and the first grant result is Granted. The loop stops at the first
        /// fine-location entry whether or not it was granted. Any exception is reported to Insights
        /// as a warning and swallowed, so a failure here does not end the activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

                foreach (var permission in permissions)
                {
                    if (permission.Equals("android.permission.ACCESS_FINE_LOCATION"))
                    {
                        if (grantResults.Length > 0 && grantResults[0] == global::Android.Content.PM.Permission.Granted)
                        {
                            if (myService != null)
                            {
                                myService.StartLightGPS();
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                    { "FileName", "MainActivity.cs" },
                    { "Where", "Permision plugin initialization" },
                    { "Issue", ex.Message },
                    { "Source", ex.Source }
                };

                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Order matters: base.OnCreate, then Forms.Init, which must run before Forms.Context,
        /// DependencyService and LoadApplication are used further down. GCM errors are caught, so
        /// they do not stop startup before LoadApplication and the player setup.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            App.status = "Active";
            Xamarin.Forms.Forms.Init(this, bundle);
            // Kept in the static activityManager, next to taskId saved in OnPause; read from
            // Forms.Context, which is usable only after Forms.Init above.
            activityManager = Forms.Context.GetSystemService(Context.ActivityService).JavaCast<ActivityManager>();
            PowerManager pm = (PowerManager)GetSystemService(PowerService);
            // The lock is made here but held only between OnResume and OnDestroy; the Full flag
            // keeps screen and CPU on while it is held.
            wakeLock = pm.NewWakeLock(WakeLockFlags.Full, TAG);
            wakeLock.SetReferenceCounted(false);
            // Converts pixels to density-independent units and truncates: a 1920-pixel-high screen
            // at density 3.0 gives 640, and at density 2.625 gives 731 (731.43 truncated).
            App.screenHeigh = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);
            App.screenWidth = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);

            // Set before the GCM block because updatedApkInstall reads App.platformDetails.
            App.platformDetails = DependencyService.Get<IPlatformDetails>().getDeviceHardware();

            #region GCM Register / Update
            try
            {
                // Any exception from the device and manifest checks, the registration lookup or
                // the database read lands in the catch below, which reports and logs it and lets
                // startup continue.
                GcmClient.CheckDevice(this);
                GcmClient.CheckManifest(this);
                var gcmRegId = GcmClient.GetRegistrationId(this);
                // The branches are exclusive and checked in order: an empty registration id
                // registers, then an empty login table registers again, and only when both exist
                // does updatedApkInstall compare the stored token and app version.
                List<LoginDetails> dbAppSetting = App.Database.GetLoginDetails();
                //First registration or new APK installation.
                if (gcmRegId.Equals(""))
                {
                    writeLog.addRecord("MainActivity.cs¦1. ++++++++ First time registration");
                    GcmClient.Register(this, "YOUR_GCM_SENDER_ID");
                }
                else if (dbAppSetting.Count == 0)
                {
                    // Registered with GCM but no saved login row: registration is requested again
                    // instead of comparing versions.
                    GcmClient.Register(this, "YOUR_GCM_SENDER_ID");
                }
                //Already registered, check app version if changed.
                else if (updatedApkInstall(gcmRegId))
                {
                    // Token or app version changed: the registration details are sent again; the
                    // SendHttpRequest is built with a null argument for this one call.
                    SendHttpRequest s = new SendHttpRequest(null);
                    s.resendRegistrationDetails();
                }


                // Logged on every pass without exception, including the empty id right after a
                // first-time Register call, since gcmRegId was read before Register.
                writeLog.addRecord("Push Token: " + gcmRegId);
            }
            catch (Exception ex)
            {
                // Warning-level report with file and place attributes; then the message, stack
                // trace, source and inner exception go to the local log as separate records.
                Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                    { "FileName", "Main Activity.cs" },
                    { "Where", "134 - Gcm Registration try failed" },
                    { "Issue", ex.Message },
                    { "Source", ex.Source }
                };

                Insights.Report(ex, attributes, Insights.Severity.Warning);
                writeLog.addRecord("Registration try failed: " + ex.Message);
                writeLog.addRecord("Registration try failed: " + ex.StackTrace);
                writeLog.addRecord("Registration try failed: " + ex.Source);
                writeLog.addRecord("Registration try failed: " + ex.InnerException);
            }
            #endregion
            // The App is created after the GCM step, so its startup sees the token and settings
            // that updatedApkInstall may have saved.
            LoadApplication(new DriverNavigationApp.App());


            // MediaPlayer.Create returns null if a resource can't be prepared, so callers of these
            // fields may see null. The players of an earlier OnCreate are released first.
            foreach (MediaPlayer player in new[] { _tickPlayer, _disabled, _enabledF, _newJobF, _pickUpF, _arrived, _newUpdate, _arrivedAuto, _missed, _jobRemoved, _msgFailed, _swoosh, _error, _noteArrived, _pobAuto })
                player?.Release();
            _tickPlayer = MediaPlayer.Create(this, Resource.Raw.tickS);
            _disabled = MediaPlayer.Create(this, Resource.Raw.DrawerCloseS);
            _enabledF = MediaPlayer.Create(this, Resource.Raw.DrawerOpenS);
            _newJobF = MediaPlayer.Create(this, Resource.Raw.NewJobReceivedS);
            _pickUpF = MediaPlayer.Create(this, Resource.Raw.tick1S);
            _arrived = MediaPlayer.Create(this, Resource.Raw.CalculationCompleteS);
            _newUpdate = MediaPlayer.Create(this, Resource.Raw.UpdateReceivedS);
            _arrivedAuto = MediaPlayer.Create(this, Resource.Raw.Arrive_SetAutoS);
            _missed = MediaPlayer.Create(this, Resource.Raw.LostConnectionS);
            _jobRemoved = MediaPlayer.Create(this, Resource.Raw.JobRemovedS);
            _msgFailed = MediaPlayer.Create(this, Resource.Raw.MessageFailedS);
            _swoosh = MediaPlayer.Create(this, Resource.Raw.sweepS);
            _error = MediaPlayer.Create(this, Resource.Raw.ErrorS);
            _noteArrived = MediaPlayer.Create(this, Resource.Raw.NotificationArrivedS);
            _pobAuto = MediaPlayer.Create(this, Resource.Raw.POB_SetAutoS);
        }
        private void firstTimeApkInstall()
        {
        }
        /// <summary>
        /// Returns true when the GCM token or the installed app version differs from what the
        /// database holds, saving the new value in each case so the next launch finds no change. It
        /// reads Forms.Context and App.Database, so Forms.Init and the database must be ready.
        /// Example: stored token A, regId B and an unchanged version give true after B is saved;
        /// both unchanged give false.
        /// </summary>
        public static bool updatedApkInstall(string regId)
        {
            DependencyService.Get<IReadFiles>().addRecord("MainActivity.cs¦2. ++++++++ Already registered with " + regId);
            DependencyService.Get<IReadFiles>().addRecord("MainActivity.cs¦2.1 ++++++++ Inside isRegister ");
            bool tokenChanged = false;
            bool appVersionChanged = false;

            #region Step 1
            var platformDetails = App.platformDetails;

            // Row 0 holds the stored token. An empty stored token is neither replaced nor counted
            // as a change, so only a differing non-empty token triggers re-registration.
            string dbTokenSotre = App.Database.GetAndroidToken(0).Token;
            if (!string.IsNullOrEmpty(dbTokenSotre))
            {
                if (dbTokenSotre != regId)
                {
                    DependencyService.Get<IReadFiles>().addRecord("MainActivity.cs¦3.1 ++++++++ New token");
                    App.Database.SaveAndroidToken(new androidToken { Token = regId, id = 0 });
                    App.PushToken = regId;
                    tokenChanged = true;
                }
            }

            #endregion
            #region Step 2

            // Only a first login row with login set is checked; with no rows or a logged-out row
            // the version step is skipped and only the token result counts.
            var dbAppSetting = App.Database.GetLoginDetails();
            if (dbAppSetting.Count != 0 && dbAppSetting[0].login)
            {
                DependencyService.Get<IReadFiles>().addRecord("MainActivity.cs¦2.2 ++++++++ Login Details are not empty ");
                string previousAppVersion = dbAppSetting[0].appVersion;
                // A missing previous version is logged only; it does not set appVersionChanged and
                // is not filled in.
                if (string.IsNullOrEmpty(previousAppVersion))
                {
                    DependencyService.Get<IReadFiles>().addRecord("MainActivity.cs¦3. ++++++++ Dont havePreviouse version record -> show register screen ");
                }
                else
                {
                    DependencyService.Get<IReadFiles>().addRecord("MainActivity.cs¦2.3 ++++++++ Checking version" + previousAppVersion + " == " + Forms.Context.PackageManager.GetPackageInfo(Forms.Context.PackageName, 0).VersionName);
                    // Plain string comparison with the installed VersionName: "1.9" against "1.10"
                    // counts as a change, and so does going from "1.10" back to "1.9".
                    if (!previousAppVersion.Equals(Forms.Context.PackageManager.GetPackageInfo(Forms.Context.PackageName, 0).VersionName))
                    {
                        DependencyService.Get<IReadFiles>().addRecord("MainActivity.cs¦4. ++++++++ Reregister as app version changed: ");
                        appVersionChanged = true;
                        dbAppSetting[0].appVersion = Forms.Context.PackageManager.GetPackageInfo(Forms.Context.PackageName, 0).VersionName;
                        // Id is set to 0 before the save, and App.appSettings is given this same
                        // object, so the later saves in OnPause and OnDestroy write the new
                        // version.
                        dbAppSetting[0].Id = 0;
                        App.appSettings = dbAppSetting[0];
                        App.Database.SaveLoginDetails(dbAppSetting[0]);
                    }
                }
            }
            #endregion
            if (appVersionChanged||tokenChanged)
            {
                DependencyService.Get<IReadFiles>().addRecord("MainActivity.cs¦5. ++++++++ Getting to re-reg process with new appVersion=" + appVersionChanged.ToString() + " and new Token="+tokenChanged.ToString());
                return true;
            }

            return false;
        }
        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            Console.WriteLine("OnPostCreate TEST");

        }
        /// <summary>
        /// Saves App.appSettings before the app sits in the background and records the task id in
        /// the static taskId; App.status stays "Background" until OnResume sets it back.
        /// </summary>
        protected override void OnPause()
        { 
            base.OnPause(); Console.WriteLine("OnPause TEST");
            writeLog.addRecord("MainActivity.cs¦Location app is moving to background");
            App.Database.SaveLoginDetails(App.appSettings);
            App.status = "Background";
            taskId=this.TaskId;
        }
        public static ActivityManager activityManager { get; set; }
        public static int taskId { get; set; }

        /// <summary>
        /// Runs after OnCreate and on every return from background, so status goes back to "Active"
        /// each time.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            Console.WriteLine("OnResume TEST");
            writeLog.addRecord("MainActivity.cs¦Location app is moving into foreground");
            App.status = "Active";
            // Acquire runs on every resume but release happens only in OnDestroy; the lock is not
            // reference-counted, so repeated resumes hold it once.
            wakeLock.Acquire();
            // Equals is called on App.ActivePage, so it must be non-null on every resume.
            if (App.ActivePage.Equals("Job screen"))
            {
                propertyChangeNotificatior.ScreenUpdate = 2;
            }
        }
        /// <summary>
        /// Settings are saved again in case they changed since the last OnPause.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Console.WriteLine("OnDestroy TEST");
            writeLog.addRecord("MainActivity.cs¦Location app is becoming inactive");
            App.Database.SaveLoginDetails(App.appSettings);
            App.status = "Destroyed";
            wakeLock.Release();
        }
        /// <summary>
        /// Handles taps on notifications that bring back the running activity. The three extras are
        /// checked one after another, so an intent carrying more than one is handled for each.
        /// Every handled extra sets App.continueProgressNotification, builds a fresh Commands and
        /// message, and cancels notification 1133, the id jobReceivedNotification posts.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            NotificationManager notificationManager = (NotificationManager)Forms.Context.GetSystemService(Context.NotificationService);
            var POBAccepted = intent.GetStringExtra("POBAccepted");
            if (!string.IsNullOrEmpty(POBAccepted))
            {
                writeLog.addRecord("MainActivity.cs¦MainActivity.CS: {{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{");
                writeLog.addRecord("MainActivity.cs¦MainActivity.CS: {{{{{{{     intent.GetStringExtra(POBAccepted)");
                writeLog.addRecord("MainActivity.cs¦MainActivity.CS: {{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{");
                App.continueProgressNotification = true;
                Commands Cmd = new Commands();
                DriverNavigationApp.Models.Message syncMessage = Cmd.getMessageDetails();
                // Only "AcceptedTentative" sends the cancel message; any other non-empty value
                // just sets the flag and clears the notification.
                if (POBAccepted.Equals("AcceptedTentative"))
                {
                    syncMessage.data = "AUTOPOB-CANCELLED BY NOTIFICATION TAP";
                    Cmd.httpRequest.sendMessage(syncMessage);
                }
                notificationManager.Cancel(1133);
            }
            var ArrivedAccepted = intent.GetStringExtra("ArrivedAccepted");
            if (!string.IsNullOrEmpty(ArrivedAccepted))
            {
                writeLog.addRecord("MainActivity.cs¦MainActivity.CS: {{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{");
                writeLog.addRecord("MainActivity.cs¦MainActivity.CS: {{{{{{{      intent.GetStringExtra(ArrivedAccepted)");
                writeLog.addRecord("MainActivity.cs¦MainActivity.CS: {{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{{");

                App.continueProgressNotification = true;
                Commands Cmd = new Commands();
                DriverNavigationApp.Models.Message syncMessage = Cmd.getMessageDetails();
                if (ArrivedAccepted.Equals("AcceptedTentative"))
                {
                    syncMessage.data = "AUTOARRIVED-CANCELLED BY NOTIFICATION TAP";
                    Cmd.httpRequest.sendMessage(syncMessage);
                }
                notificationManager.Cancel(1133);
            }
            // "Accepted" and "AcceptedTentative" send the same confirm command with different
            // suffixes and pass that same string to getCurrentLocation; "Declined" sends a timed
            // reject and zeroes App.SecondsToShow. Any other value sends nothing but still cancels
            // the notification.
            var JobAccepted = intent.GetStringExtra("JobAccepted");
            if (!string.IsNullOrEmpty(JobAccepted))
            {
                App.continueProgressNotification = true;
                Commands Cmd = new Commands();
                DriverNavigationApp.Models.Message syncMessage = Cmd.getMessageDetails();
                if (JobAccepted.Equals("AcceptedTentative"))
                {
                    writeLog.addRecord("MainActivity.cs¦MainActivity.CS: 239: CONFIRMJOBANDENROUTE from background");
                    syncMessage.data = "CONFIRMJOBANDENROUTE|TENTATIVE";
                    Cmd.httpRequest.sendMessage(syncMessage);
                    //Send current location to get distanceToOrigin
                    DependencyService.Get<ILocationRequest>().getCurrentLocation("CONFIRMJOBANDENROUTE|TENTATIVE");
                }
                if (JobAccepted.Equals("Accepted"))
                {
                    writeLog.addRecord("MainActivity.cs¦MainActivity.CS: 239: CONFIRMJOBANDENROUTE from background");
                    syncMessage.data = "CONFIRMJOBANDENROUTE|BACKGROUND";
                    Cmd.httpRequest.sendMessage(syncMessage);
                    //Send current location to get distanceToOrigin.
                    DependencyService.Get<ILocationRequest>().getCurrentLocation("CONFIRMJOBANDENROUTE|BACKGROUND");
                }
                if (JobAccepted.Equals("Declined"))
                {
                    writeLog.addRecord("MainActivity.cs¦MainActivity.CS: 239: TIMEDREJECTJOB from background");
                    syncMessage.data = "TIMEDREJECTJOB|BACKGROUND";
                    Cmd.httpRequest.sendMessage(syncMessage);
                    App.SecondsToShow = 0;
                }
                notificationManager.Cancel(1133);
            }
        }
        /// <summary>
        /// True for a null or zero-length array; elements are not inspected.
        /// </summary>
        public bool IsNullOrEmpty(Array array)
        {
            return (array == null || array.Length == 0);
        }
        /// <summary>
        /// Only App.status is kept; OnRestoreInstanceState reads it back under the same "status"
        /// key.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("status", DriverNavigationApp.App.status);
            Console.WriteLine("OnSaveInstanceState TEST"); base.OnSaveInstanceState(outState);
        }
        /// <summary>
        /// Android calls this after OnCreate and before OnResume, so the restored status replaces
        /// the "Active" set in OnCreate until OnResume sets "Active" again.
        /// </summary>
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            Console.WriteLine("OnRestoreInstanceState TEST");
            App.status = savedInstanceState.GetString("status");
        }
    }
}
