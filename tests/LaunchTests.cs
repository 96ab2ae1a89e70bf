/*
 * Checks the Android start-up and lifecycle through AppHost and Host. One launch ends on
 * MainActivity showing the job screen with device details, a held wake lock and the stored push
 * token. A second start reuses the running activity. Re-registration happens only when the stored
 * app version differs. Pause and resume save settings and track App.status.
 */
using System.Linq;
using DriverNavigationApp.Models;
using DriverNavigationApp.Views;
using driverNavigationApp.Android;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace DriverNavigationApp.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void Launch_runs_the_splash_then_MainActivity_which_sets_up_the_app()
        {
            var activity = AppHost.Launch();

            Assert.IsType<MainActivity>(activity);
            Assert.Single(Host.Activities);
            Assert.Equal("Active", App.status);
            Assert.Equal((360, 640), (App.screenWidth, App.screenHeigh));
            Assert.Equal("Acme_X1", App.platformDetails.HardwareVersion);
            Assert.Equal("1.0", App.platformDetails.appVersion);
            Assert.True(Phone.WakeLocks.Single().IsHeld);
            // The token saved under id 0 equals the activity's GCM registration id.
            Assert.Equal(Gcm.Client.GcmClient.GetRegistrationId(activity), App.Database.GetAndroidToken(0).Token);
            var page = (NavigationPage)Application.Current.MainPage;
            Assert.IsType<jobScreen>(page.CurrentPage);
            Assert.Equal("Job screen", App.ActivePage);
            Assert.Contains(activity.Renderers, r => r is driverNavigationApp.Android.Services.MapRendererDroid);
            Assert.NotNull(activity.ActionBar.Icon);
            Assert.NotNull(MainActivity._tickPlayer);
            Assert.Contains("First time registration", AppHost.Log);
        }

        [Fact]
        public void A_second_launch_while_the_app_runs_only_closes_the_splash()
        {
            var first = AppHost.Launch();
            // Start while running keeps the same MainActivity current and adds none.
            Host.Start();
            Assert.Same(first, Host.Current);
            Assert.Single(Host.Activities);
        }

        [Fact]
        public void Launch_with_a_stored_id_reregisters_only_when_the_app_version_changed()
        {
            AppHost.Launch();
            // The stored version equals the running one, so no register request is sent.
            AppHost.Restart(new LoginDetails { Id = 0, UniqueCode = "D7", DataPin = "1234", appVersion = "1.0", login = true });
            Assert.Equal(0, AppHost.Requests("api/register"));

            // An older stored version sends one register request carrying UniqueCode and updates
            // the stored version.
            AppHost.Restart(new LoginDetails { Id = 0, UniqueCode = "D7", DataPin = "1234", appVersion = "0.9", login = true });
            Assert.True(AppHost.WaitFor(() => AppHost.Requests("api/register") == 1));
            Assert.Equal("1.0", App.Database.GetLogin().appVersion);
            Assert.Contains("\"UniqueCode\":\"D7\"", AppHost.Server.RequestsTo("api/register")[0].Body);
        }

        [Fact]
        public void updatedApkInstall_reports_a_changed_token_or_version_of_a_logged_in_user()
        {
            AppHost.Launch();
            string token = App.Database.GetAndroidToken(0).Token;
            // It returns true only for a differing token, which it also copies to App.PushToken.
            Assert.False(MainActivity.updatedApkInstall(token));
            Assert.True(MainActivity.updatedApkInstall("new-token"));
            Assert.Equal("new-token", App.PushToken);

            // Each Seed breaks one condition: logged out, an empty stored version, or an empty
            // stored token. Each gives false even for a differing token.
            AppHost.Seed(new LoginDetails { Id = 0, appVersion = "0.9", login = false });
            Assert.False(MainActivity.updatedApkInstall("new-token"));
            AppHost.Seed(new LoginDetails { Id = 0, appVersion = "", login = true });
            Assert.False(MainActivity.updatedApkInstall("new-token"));
            AppHost.Seed(new androidToken { id = 0, Token = "" });
            Assert.False(MainActivity.updatedApkInstall("other-token"));
        }

        [Fact]
        public void Lifecycle_saves_settings_tracks_status_and_frees_the_wake_lock()
        {
            AppHost.Launch();
            App.receivePushNotificationPin("4321");
            App.appSettings.UniqueCode = "D9";

            // Pausing writes App.appSettings to the database, so GetLogin returns the UniqueCode
            // changed in memory.
            Host.Pause();
            Assert.Equal("Background", App.status);
            Assert.Equal("D9", App.Database.GetLogin().UniqueCode);

            AppHost.Seed(new jobDetails { infoToDisplay = "Airport", infoJobTime = "23:59" });
            // A job seeded while paused shows in JobList after resume. A second pause and resume
            // still leaves one held wake lock.
            Host.Resume();
            Host.Pause();
            Host.Resume();
            Assert.Equal("Active", App.status);
            Assert.Equal("Airport", jobScreen.JobList.Single().infoToDisplay);
            var wakeLock = Phone.WakeLocks.Single();
            Assert.True(wakeLock.IsHeld);

            Host.Pause();
            // Recreating without resume leaves Background and releases the lock held before.
            Host.Recreate(resume: false);
            Assert.Equal("Background", App.status);
            Assert.False(wakeLock.IsHeld);
        }
    }
}
