/*
 * Tests the Android services that DependencyService returns after AppHost.Launch, and two custom
 * renderers. Each test resolves an interface, changes switches on Phone or moves Host's clock,
 * then checks what the service returns or what Phone recorded: notifications, alarms, dialogs,
 * played sounds and canvas operations. Later steps inside a test rely on switches set by earlier
 * ones, such as GrantOnRequest, so their order matters.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHUD;
using TimePickerDialog = Android.App.TimePickerDialog;
using Canvas = Android.Graphics.Canvas;
using Android.Views;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using driverNavigationApp.Android.Renderer;
using driverNavigationApp.Droid.Renderer;
using Plugin.Permissions.Abstractions;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace DriverNavigationApp.Tests
{
    public class DeviceServiceTests
    {
        const string PhoneState = "android.permission.READ_PHONE_STATE";

        /// <summary>
        /// Without the phone permission, the synchronous reader fills the version fields but not
        /// the SIM. The async reader asks for the permission and blanks the guarded fields when it
        /// is refused. A grant then also reaches later synchronous reads.
        /// </summary>
        [Fact]
        public async Task Device_details_read_the_SIM_only_with_the_phone_permission()
        {
            AppHost.Launch();
            var details = DependencyService.Get<IPlatformDetails>();
            var partial = details.getDeviceHardware();
            // The missing permission is reported through Insights as a SecurityException rather
            // than thrown, and simNumber stays null.
            Assert.Equal(("8.1.0", 27, null), (partial.Version, partial.osSDKVersion, partial.simNumber));
            Assert.IsType<Java.Lang.SecurityException>(Xamarin.Insights.Reports.Last().exception);

            var denied = await details.getDeviceHardwareAsync();
            // The async path gives empty strings where the synchronous one gave null.
            Assert.Equal(("", "", ""), (denied.simNumber, denied.phoneNumber, denied.identifier));
            // From here every permission request is granted, and the grant persists, which is why
            // the synchronous read at the end also sees the SIM.
            Phone.GrantOnRequest = true;
            var granted = await details.getDeviceHardwareAsync();
            Assert.Equal(("8944100000000000001", "+440000000001", "350000000000001"), (granted.simNumber, granted.phoneNumber, granted.identifier));
            // DeviceToken is the token already stored in App.Database.
            Assert.Equal(App.Database.GetAndroidToken().Token, granted.DeviceToken);
            Assert.Equal("8944100000000000001", details.getDeviceHardware().simNumber);

            var login = details.getDeviceHardwareLogin();
            // The login variant puts in two separate fields the two parts that LaunchTests sees
            // joined as App.platformDetails.HardwareVersion, and it leaves DeviceToken null.
            Assert.Equal(("Acme", "X1", "1.0", null), (login.HardwareVersion, login.identifier, login.appVersion, login.DeviceToken));
        }

        /// <summary>
        /// getNetworkConnectionStatus is true for any connection, getWIFIConnectionStatus only for
        /// wifi, and getConnectionStatus only for mobile.
        /// </summary>
        [Fact]
        public void Network_status_reads_any_wifi_or_mobile_connection()
        {
            AppHost.Launch();
            var network = DependencyService.Get<INetworkStatus>();
            Assert.Equal((true, true, false), (network.getNetworkConnectionStatus(), network.getWIFIConnectionStatus(), network.getConnectionStatus()));
            Phone.WifiConnected = false;
            Phone.MobileConnected = true;
            Assert.Equal((true, false, true), (network.getNetworkConnectionStatus(), network.getWIFIConnectionStatus(), network.getConnectionStatus()));
            // When wifi hardware is absent, the readers still work, and mobile alone keeps the
            // first and third true.
            Phone.HasWifi = false;
            Assert.Equal((true, false, true), (network.getNetworkConnectionStatus(), network.getWIFIConnectionStatus(), network.getConnectionStatus()));
            Phone.MobileConnected = false;
            Phone.HasMobile = false;
            Assert.Equal((false, false, false), (network.getNetworkConnectionStatus(), network.getWIFIConnectionStatus(), network.getConnectionStatus()));
        }

        /// <summary>
        /// The title and body are derived from type, so a fired notification shows which reminder
        /// it was; type c gives Reminder c.
        /// </summary>
        static notificationBody Reminder(string type, double seconds) => new notificationBody { type = type, title = "Reminder " + type, alertBody = "Body " + type, SendNotificationSeconds = seconds };

        [Fact]
        public void Local_notifications_post_the_job_alert_and_fire_reminders_by_key()
        {
            AppHost.Launch();
            App.jobID = "J42";
            var notification = DependencyService.Get<ILocalNotification>();
            notification.cleanNotificationList();
            // The braces appear unchanged in both Text and BigText, so the message is not used as
            // a format string.
            notification.jobReceivedNotification("push", "Pick up at the airport {T5}", 0);
            Assert.Equal(("Job starts: J42", "Pick up at the airport {T5}", "Pick up at the airport {T5}"), (Phone.Notifications[1133].Title, Phone.Notifications[1133].Text, Phone.Notifications[1133].BigText));

            // A second schedule under the same key replaces the first. Only the 40 s one is left,
            // so nothing has fired at 39 s, and it shows under id 0 at 40 s.
            notification.driverReminderNotification("Leave now", "Traffic ahead", 30, "leave");
            notification.driverReminderNotification("Leave now", "Traffic ahead", 40, "leave");
            Assert.True(notification.chekIfKeyExist("leave"));
            Host.AdvanceClock(39000);
            Assert.False(Phone.Notifications.ContainsKey(0));
            Host.AdvanceClock(1000);
            Assert.Equal(("Leave now", "Traffic ahead"), (Phone.Notifications[0].Title, Phone.Notifications[0].Text));

            // Trace: b is first set at 2.7 s, then replaced by the 10 s entry from
            // addNotificationToAlarm, so nothing has fired after 3 s. c fires at 4 s. After 60 s
            // the latest notification is b, not a.
            notification.AddListOfNotifications(new[] { Reminder("a", 60), Reminder("b", 2.7) }.ToList());
            notification.AddListOfNotifications(new[] { Reminder("a", 5), Reminder("c", 4) }.ToList());
            notification.addNotificationToAlarm(Reminder("b", 10));
            // Cancelling leaves the key registered; only cleanLastNotification removes it.
            notification.cancelDriverReminderNotification("a");
            Assert.True(notification.chekIfKeyExist("a"));
            notification.cleanLastNotification("a");
            Assert.False(notification.chekIfKeyExist("a"));
            // Clearing Phone's record keeps the timed checks below from seeing earlier
            // notifications.
            Phone.Notifications.Clear();
            Host.AdvanceClock(3000);
            Assert.Empty(Phone.Notifications);
            Host.AdvanceClock(1000);
            Assert.Equal("Reminder c", Phone.Notifications[0].Title);
            Host.AdvanceClock(56000);
            Assert.Equal("Reminder b", Phone.Notifications[0].Title);

            notification.driverReminderNotification("Later", "x", 100, "later");
            // cleanNotificationList drops pending keys and their alarms together.
            notification.cleanNotificationList();
            Assert.False(notification.chekIfKeyExist("later"));
            Assert.Empty(Phone.Alarms);

            // A reminder that fires after the process ended still shows, and its tap opens the app.
            notification.driverReminderNotification("Pick up", "Body d", 5, "d");
            // The text must survive Kill, since it reaches MainActivity's intent as the message
            // extra.
            Host.Kill();
            Host.AdvanceClock(5000);
            Host.TapNotification(0);
            Assert.Equal("Body d", Assert.IsType<driverNavigationApp.Android.MainActivity>(Host.Current).Intent.GetStringExtra("message"));
        }

        /// <summary>
        /// Looks the button up in the most recently shown dialog, so the dialog under test must be
        /// the last one opened.
        /// </summary>
        static Android.Widget.Button DialogButton(int id) => Phone.Dialogs.Last().ContentView.FindViewById<Android.Widget.Button>(id);

        /// <summary>
        /// The task completes when a button is pressed: true for button1, false for buttonDecline.
        /// </summary>
        [Fact]
        public async Task Alert_dialogs_answer_true_for_accept_and_false_for_decline()
        {
            AppHost.Launch();
            var alerts = DependencyService.Get<ICustomAlertDialog>();
            var one = alerts.getMenuAlertDialog("Notice", "Shift ends soon", "OK");
            var header = Phone.Dialogs.Last().ContentView.FindViewById<Android.Widget.TextView>(driverNavigationApp.Android.Resource.Id.messageHeader_TextBox);
            // Cancelable is false, so back cannot close the dialog and leave the task pending.
            Assert.Equal(("Notice", "OK", false), (header.Text, DialogButton(driverNavigationApp.Android.Resource.Id.button1).Text, Phone.Dialogs.Last().Cancelable));
            DialogButton(driverNavigationApp.Android.Resource.Id.button1).PerformClick();
            Assert.True(await one);
            // Answering removes the dialog, which lets DialogButton find the next one's buttons.
            Assert.Empty(Phone.Dialogs);

            var two = alerts.getMenuAlertDialog("Job", "Take it?", "Yes", "No");
            DialogButton(driverNavigationApp.Android.Resource.Id.buttonDecline).PerformClick();
            Assert.False(await two);
            var again = alerts.getMenuAlertDialog("Job", "Take it?", "Yes", "No");
            DialogButton(driverNavigationApp.Android.Resource.Id.button1).PerformClick();
            Assert.True(await again);
        }

        /// <summary>
        /// Failier and Success switch Kind to error and success. The timed overload runs its
        /// timeout callback only when the countdown runs out; a tap runs the cancel callback
        /// instead.
        /// </summary>
        [Fact]
        public void HUD_shows_and_counts_down_and_only_a_run_out_times_out()
        {
            AppHost.Launch();
            var hud = DependencyService.Get<ICustomDialog>();
            hud.Show();
            Assert.Equal("Processing...", AndHUD.Shared.Status);
            hud.Show("Sending", "Messages", () => { });
            Assert.Equal(("Sending", "Messages"), (AndHUD.Shared.Status, AndHUD.Shared.Header));
            hud.Failier("No signal");
            Assert.Equal(("error", "No signal"), (AndHUD.Shared.Kind, AndHUD.Shared.Status));
            hud.Success("Sent");
            Assert.Equal("success", AndHUD.Shared.Kind);
            hud.Dismiss();
            Assert.False(AndHUD.Shared.IsShowing);
            Assert.Equal("keyboard", hud.GetKeyboard());

            bool timedOut = false;
            // This call and the next differ only in 200 versus 10000; the short value lets the
            // countdown run out without a tap.
            hud.Show("Wait", () => { }, () => timedOut = true, "Count", 0, true, 200, 0, false);
            Assert.True(AppHost.WaitFor(() => timedOut));
            timedOut = false;
            bool cancelled = false;
            hud.Show("Wait", () => cancelled = true, () => timedOut = true, "Count", 0, true, 10000, 0, false);
            Assert.True(AppHost.WaitFor(() => AndHUD.Shared.IsShowing));
            AndHUD.Shared.Tap();
            Assert.True(AppHost.WaitFor(() => !AndHUD.Shared.IsShowing));
            // Gives a late timeout callback time to run, so the check shows the tap alone decided
            // the outcome.
            System.Threading.Thread.Sleep(300);
            Assert.Equal((false, true), (timedOut, cancelled));
        }

        /// <summary>
        /// ProcessJobRequest plays NewJobReceivedS and shows the job text as the HUD body. Running
        /// out calls the refuse callback; a tap calls the accept callback.
        /// </summary>
        [Fact]
        public void A_job_offer_is_accepted_by_a_tap_and_refused_when_it_runs_out()
        {
            AppHost.Launch();
            var hud = DependencyService.Get<ICustomDialog>();
            // App.SecondsToShow is set to the same value as the countdown argument in both calls.
            App.SecondsToShow = 400;
            string outcome = null;
            hud.ProcessJobRequest("Tap to accept", () => outcome = "accepted", () => outcome = "refused", "New job", "Airport 10:30", 0, true, 400, 0, true);
            Assert.True(AppHost.WaitFor(() => outcome != null));
            Assert.Equal("refused", outcome);
            Assert.Contains("NewJobReceivedS", Phone.PlayedSounds);

            outcome = null;
            App.SecondsToShow = 10000;
            hud.ProcessJobRequest("Tap to accept", () => outcome = "accepted", () => outcome = "refused", "New job", "Station 11:00", 0, true, 10000, 0, true);
            Assert.True(AppHost.WaitFor(() => AndHUD.Shared.Body == "Station 11:00"));
            AndHUD.Shared.Tap();
            Assert.True(AppHost.WaitFor(() => outcome != null));
            Assert.Equal("accepted", outcome);
        }

        /// <summary>
        /// SaveFile writes into AppHost.Files by name, and the partFileName_ methods match stored
        /// names by their ending.
        /// </summary>
        [Fact]
        public async Task Files_are_saved_loaded_matched_by_suffix_and_cleaned_up()
        {
            AppHost.Launch();
            var files = DependencyService.Get<ISaveAndLoad>();
            string path = files.SaveFile("123_route.pdf", new byte[] { 1, 2, 3 });
            Assert.Equal(Path.Combine(AppHost.Files, "123_route.pdf"), path);
            Assert.Equal(new byte[] { 1, 2, 3 }, files.LoadFile("123_route.pdf"));
            Assert.True(files.fileExistCheck("123_route.pdf"));
            // route.pdf finds 123_route.pdf; map.pdf finds nothing.
            Assert.True(files.partFileName_fileExistCheck("route.pdf"));
            Assert.False(files.partFileName_fileExistCheck("map.pdf"));
            Assert.Equal(path, files.partFileName_filePath("route.pdf"));
            Assert.Equal(path, files.filePath("123_route.pdf"));

            // Asking for a clip under a different time prefix reports false and leaves the saved
            // clip gone.
            files.SaveFile("20240101120000_clip.mp4", new byte[1]);
            Assert.True(files.VideoFileExistCheck("20240202120000_clip.mp4") == false);
            Assert.False(files.fileExistCheck("20240101120000_clip.mp4"));

            File.SetLastWriteTime(path, new DateTime(2024, 1, 5, 14, 30, 0));
            Assert.Equal(new DateTime(2024, 1, 5, 14, 30, 0), files.fileTimeStamp("123_route.pdf"));
            // The digit string gives the write time to the second. The same second counts as
            // unchanged; one second later counts as changed.
            Assert.False(files.fileTimeStampChanged("123_route.pdf", "20240105143000"));
            Assert.True(files.fileTimeStampChanged("123_route.pdf", "20240105143001"));
            // An access time eleven days old is enough for fileToDeleteCheck to delete the file.
            File.SetLastAccessTime(path, DateTime.Now.AddDays(-11));
            files.fileToDeleteCheck();
            Assert.False(files.fileExistCheck("123_route.pdf"));

            // Without the storage permission SaveFilePublicStorage returns an empty string, not a
            // path.
            Assert.Equal("", await files.SaveFilePublicStorage("ticket.pdf", new byte[] { 9 }));
            Phone.GrantOnRequest = true;
            string shared = await files.SaveFilePublicStorage("ticket.pdf", new byte[] { 9 });
            Assert.Equal(Path.Combine(Phone.ExternalStorage, "download", "ticket.pdf"), shared);
            Assert.True(File.Exists(shared));

            // The SQLite path lies in the same private folder as SaveFile's files.
            Assert.Equal(Path.Combine(AppHost.Files, "app.db3"), DependencyService.Get<IGetSQLitePath>().GetSQLitePath("app.db3"));
        }

        [Fact]
        public void Sounds_play_by_name()
        {
            AppHost.Launch();
            var audio = DependencyService.Get<IPlayAudio>();
            // Five calls give four entries: each known name plays one mapped resource in call
            // order, and the unknown name plays nothing without throwing.
            foreach (var name in new[] { "tick.mp3", "swoosh", "arrived_AUTO.mp3", "POB_Auto_Detected.mp3", "unknown.mp3" }) audio.PlaySound(name);
            Assert.Equal(new[] { "tickS", "sweepS", "Arrive_SetAutoS", "POB_SetAutoS" }, Phone.PlayedSounds);
        }

        /// <summary>
        /// Each result sets only the asked group's status; the others stay Unknown.
        /// </summary>
        [Fact]
        public async Task Permissions_are_checked_and_asked_per_group_and_a_failed_ask_frees_the_next()
        {
            AppHost.Launch();
            var permissions = DependencyService.Get<IPermissions>();
            Phone.Granted.Add("android.permission.ACCESS_FINE_LOCATION");
            Phone.Granted.Add("android.permission.ACCESS_COARSE_LOCATION");
            var location = await permissions.GetPermissions(Permission.Location);
            Assert.Equal((PermissionStatus.Granted, PermissionStatus.Unknown), (location.locationPerm, location.phonePerm));

            // Without GrantOnRequest the request is refused, giving Denied.
            Assert.Equal(PermissionStatus.Denied, (await permissions.GetPermissions(Permission.Contacts)).contactsPerm);
            Phone.GrantOnRequest = true;
            Assert.Equal(PermissionStatus.Granted, (await permissions.GetPermissions(Permission.Storage)).storagePerm);

            Phone.PermissionDialogShowing = true;
            // A request made while a permission dialog is already up returns null.
            Assert.Null(await permissions.GetPermissions(Permission.Phone));
            Phone.PermissionDialogShowing = false;
            var next = permissions.GetPermissions(Permission.Phone);
            // If the failed ask left the next request waiting, the three-second delay would finish
            // first and Same would fail.
            Assert.Same(next, await Task.WhenAny(next, Task.Delay(3000)));
            Assert.Equal(PermissionStatus.Granted, (await next).phonePerm);
        }

        /// <summary>
        /// On SDK 19 the button draws its child clipped to a circle and strokes a border, uses a
        /// software layer and redraws when BorderColor changes. The time picker keeps quarter
        /// hours.
        /// </summary>
        [Fact]
        public void Renderers_draw_round_buttons_hide_the_bar_icon_and_pick_quarter_hours()
        {
            var activity = AppHost.Launch(db => db.Insert(new jobDetails { infoToDisplay = "Airport", infoJobTime = "10:30" }));
            Assert.Equal(LayerType.None, activity.Renderers.OfType<customButtonRenderer>().First().LayerType);
            Phone.SdkInt = 19;
            // Pause and Resume give a renderer made after SdkInt changed; Last picks it.
            Host.Pause();
            Host.Resume();
            var button = activity.Renderers.OfType<customButtonRenderer>().Last();
            Phone.CanvasOps.Clear();
            button.Draw(new Canvas(200, 100));
            // For a 200 by 100 canvas the circle is centred at (100, 50). The child is clipped
            // inside save/restore, and the border is drawn after restore without the clip.
            Assert.Equal(new[] { "save", "clip circle(100,50,r=35)", "drawChild Button", "restore", "draw circle(100,50,r=35) Stroke width=5 color=#FFFFFFFF" }, Phone.CanvasOps);
            int before = button.Invalidations;
            ((Xamarin.Forms.Button)button.Element).BorderColor = Color.Red;
            Assert.Equal(before + 1, button.Invalidations);
            // Shifting the ARGB value right by 24 leaves the alpha byte; 0 means the action bar
            // icon is fully transparent.
            Assert.Equal((0, LayerType.Software), ((activity.ActionBar.Icon as Android.Graphics.Drawables.ColorDrawable).Color.ToArgb() >> 24, button.LayerType));

            var picker = new TimePicker { Time = new TimeSpan(9, 50, 0) };
            ((StackLayout)((ContentPage)((NavigationPage)Application.Current.MainPage).CurrentPage).Content).Children.Add(picker);
            var renderer = activity.Renderers.OfType<payCustomTimePicker>().Single();
            Assert.Equal("09:50", renderer.Control.Text);
            renderer.Control.PerformClick();
            var dialog = (TimePickerDialog)Phone.Dialogs.Last();
            // The field shows 09:50 as set, but the dialog opens at 9:45.
            Assert.Equal((9, 45), (dialog.Hour, dialog.Minute));
            dialog.OnTimeChanged(null, 14, 37);
            dialog.ClickSet();
            // Choosing 14:37 sets 14:30 in both the model and the shown text.
            Assert.Equal(new TimeSpan(14, 30, 0), picker.Time);
            Assert.Equal("14:30", renderer.Control.Text);
        }
    }
}
