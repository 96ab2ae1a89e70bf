/*
 * Drives the Android push receiver by broadcasting GCM RECEIVE and REGISTRATION intents. It checks
 * the effects on the database, app settings, notifications keyed by id, and requests to the
 * server. Message extras are keyed by type: Reg and MSG carry a pin, PMSG and TMSG carry text, and
 * Control carries a JSON job list. Replies arrive as pending intents to MainActivity, and server
 * calls are polled with AppHost.WaitFor because they may complete after the broadcast returns.
 */
using System.Linq;
using Android.App;
using Android.Content;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using DriverNavigationApp.Views;
using driverNavigationApp.Android;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace DriverNavigationApp.Tests
{
    public class PushTests
    {
        /// <summary>
        /// Two jobs with one point each; after storage their points get regions 1 and 2 in job
        /// order.
        /// </summary>
        const string TwoJobs = "{\"jobs\":[{\"infoToDisplay\":\"Airport\",\"infoJobTime\":\"10:30\",\"points\":[{\"Lat\":51.5,\"Lng\":-0.1,\"Radius\":100,\"RadiusLeave\":300}]}," +
                               "{\"infoToDisplay\":\"Station\",\"infoJobTime\":\"11:00\",\"points\":[{\"Lat\":51.6,\"Lng\":-0.2,\"Radius\":80,\"RadiusLeave\":200}]}]}";

        static void Push(string key, string value) => Host.SendBroadcast(new Intent("com.google.android.c2dm.intent.RECEIVE").PutExtra(key, value));

        static void Registration(string id) => Host.SendBroadcast(new Intent("com.google.android.c2dm.intent.REGISTRATION").PutExtra("registration_id", id));

        [Fact]
        public void A_new_token_is_stored_and_a_changed_one_resent_to_the_server()
        {
            AppHost.Launch();
            // The token stored once a pin arrives is read back so it can be re-registered
            // unchanged.
            App.receivePushNotificationPin("1234");
            string first = App.Database.GetAndroidToken(0).Token;

            // Re-registering the same token must not contact the server; only the changed token-2
            // is stored and sent, giving exactly one api/register request.
            Registration(first);
            Registration("token-2");

            Assert.Equal("token-2", App.Database.GetAndroidToken(0).Token);
            Assert.True(AppHost.WaitFor(() => AppHost.Requests("api/register") == 1));
            Assert.Contains("token-2", AppHost.Server.RequestsTo("api/register")[0].Body);
        }

        [Fact]
        public void Pin_messages_store_the_login_row()
        {
            AppHost.Launch();
            // A Reg pin sets the pin, marks the app logged in and records version 1.0 in
            // appSettings.
            Push("Reg", "5555");
            Assert.Equal(("5555", true, "1.0"), (App.appSettings.DataPin, App.appSettings.login, App.appSettings.appVersion));
            // A later MSG pin updates the single login row at Id 0 rather than adding a second
            // one.
            Push("MSG", "6666");
            var login = App.Database.GetLoginDetails().Single();
            Assert.Equal((0, "6666"), (login.Id, login.DataPin));
        }

        [Fact]
        public void PMSG_posts_Navigator_Update_whose_tap_opens_the_app_only_when_not_active()
        {
            AppHost.Launch();
            Push("PMSG", "Pick up at 10:30 {gate 3}");
            // PMSG posts under id 1000 with its text kept verbatim, braces included; while the app
            // is active the notification has no tap action.
            var update = Phone.Notifications[1000];
            Assert.Equal(("Navigator Update", "Pick up at 10:30 {gate 3}"), (update.Title, update.Text));
            Assert.Null(update.ContentIntent);

            // Once paused, the same id is updated and gains a content intent whose tap brings the
            // app back to Active.
            Host.Pause();
            Push("PMSG", "Moved to 10:45");
            Assert.Equal("Moved to 10:45", Phone.Notifications[1000].Text);
            Assert.NotNull(Phone.Notifications[1000].ContentIntent);
            Host.TapNotification(1000);
            Assert.Equal("Active", App.status);
        }

        [Fact]
        public void TMSG_becomes_a_local_notification_when_its_alarm_fires()
        {
            AppHost.Launch();
            // A reminder is not replaced by the alarm of a message sent through another instance.
            new localNotification().driverReminderNotification("Leave now", "Traffic ahead", 30, "leave");
            // TMSG posts nothing at once; its alarm fires on the next clock step and shows the
            // text under id 0, titled Message:.
            Push("TMSG", "Call the office");
            Assert.False(Phone.Notifications.ContainsKey(0));
            Host.AdvanceClock(0);
            Assert.Equal(("Message: ", "Call the office"), (Phone.Notifications[0].Title, Phone.Notifications[0].Text));
            // The reminder fires only on this later advance and then takes over id 0 from the
            // message.
            Host.AdvanceClock(30000);
            Assert.Equal("Leave now", Phone.Notifications[0].Title);
        }

        [Fact]
        public void Control_replaces_the_jobs_and_points_and_reloads_the_job_screen()
        {
            AppHost.Launch(db => db.Insert(new jobDetails { infoToDisplay = "Old", infoJobTime = "09:00" }));
            Assert.Single(jobScreen.JobList);

            Push("Control", TwoJobs);

            Assert.Equal(new[] { "Airport", "Station" }, App.Database.GetJobsList().Select(j => j.infoToDisplay));
            Assert.Equal(new[] { 1, 2 }, App.Database.GetJobPointsList().Select(p => p.Region));
            Assert.Equal(2, jobScreen.JobList.Count);
            Assert.Equal(2, jobScreen.ActionList.Count);
            Assert.Equal("POB", jobScreen.timeColorButtonList[1]._buttonPOB.Text);

            // Malformed JSON is ignored and leaves the two stored jobs in place.
            Push("Control", "{not json");
            Assert.Equal(2, App.Database.GetJobsList().Count);
        }

        [Fact]
        public void With_no_activity_running_a_message_only_posts_the_status_notification()
        {
            AppHost.Launch();
            // With no activity alive, a message only posts notification 1253 and stores no login;
            // tapping it launches MainActivity.
            Host.Kill();
            Push("Reg", "7777");
            Assert.Equal(new[] { 1253 }, Phone.Notifications.Keys);
            Assert.Equal("Status change received", Phone.Notifications[1253].Title);
            Assert.Null(App.Database.GetLogin());

            Host.TapNotification(1253);
            Assert.IsType<MainActivity>(Host.Current);
        }

        static void Reply(string key, string value)
        {
            // SingleTop routes the reply into the running MainActivity rather than a new one, and
            // UpdateCurrent with request code 7 replaces the extras of any earlier pending intent
            // with that code.
            var intent = new Intent(Forms.Context, typeof(MainActivity)).SetFlags(ActivityFlags.SingleTop).PutExtra(key, value);
            PendingIntent.GetActivity(Forms.Context, 7, intent, PendingIntentFlags.UpdateCurrent).Send();
        }

        /// <summary>
        /// Polls until some api/message request carries the given value as its JSON data field.
        /// </summary>
        static bool Sent(string data) => AppHost.WaitFor(() => AppHost.Server.RequestsTo("api/message").Any(r => r.Body.Contains("\"data\":\"" + data + "\"")));

        [Fact]
        public void Notification_replies_reach_the_server_and_cancel_the_job_alert()
        {
            var activity = AppHost.Launch(db => db.InsertAll(new object[] { new jobPoint { Lat = 51.5, Lng = -0.1, Region = 1 }, new jobPoint { Lat = 51.6, Lng = -0.2, Region = 1 } }));
            var notification = DependencyService.Get<ILocalNotification>();

            notification.jobReceivedNotification("push", "New job", 0);
            // Accepting the POB prompt reports the auto POB as cancelled by the tap, removes job
            // notification 1133 and keeps the same activity instance.
            Reply("POBAccepted", "AcceptedTentative");
            Assert.True(Sent("AUTOPOB-CANCELLED BY NOTIFICATION TAP"));
            Assert.False(Phone.Notifications.ContainsKey(1133));
            Assert.Same(activity, Host.Current);

            Reply("ArrivedAccepted", "AcceptedTentative");
            Assert.True(Sent("AUTOARRIVED-CANCELLED BY NOTIFICATION TAP"));

            notification.jobReceivedNotification("push", "New job", 0);
            Reply("JobAccepted", "Accepted");
            // Accepting the job sends its confirmation, dismisses 1133 and triggers one directions
            // request; tracking is then stopped.
            Assert.True(Sent("CONFIRMJOBANDENROUTE|BACKGROUND"));
            Assert.False(Phone.Notifications.ContainsKey(1133));
            Assert.True(AppHost.WaitFor(() => AppHost.Requests("directions/json") == 1));
            DependencyService.Get<ILocationRequest>().stopTracking("test");

            // Declining sends a timed reject and resets SecondsToShow to 0.
            Reply("JobAccepted", "Declined");
            Assert.True(Sent("TIMEDREJECTJOB|BACKGROUND"));
            Assert.Equal(0, App.SecondsToShow);
        }
    }
}
