using System.Linq;
using Android.OS;
using DriverNavigationApp.Views;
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

            Assert.IsType<driverNavigationApp.Android.MainActivity>(activity);
            Assert.Equal("Active", App.status);
            Assert.Equal((360, 640), (App.screenWidth, App.screenHeigh));
            Assert.Equal("Acme_X1", App.platformDetails.HardwareVersion);
            Assert.Equal("1.0", App.platformDetails.appVersion);
            Assert.True(Phone.WakeLocks.Single().IsHeld);
            var token = App.Database.GetAndroidToken(0);
            Assert.Equal(Gcm.Client.GcmClient.GetRegistrationId(activity), token.Token);
            var page = (NavigationPage)Application.Current.MainPage;
            Assert.IsType<jobScreen>(page.CurrentPage);
            Assert.Equal("Job screen", App.ActivePage);
            Assert.Contains(activity.Renderers, r => r is driverNavigationApp.Android.Services.MapRendererDroid);
            Assert.NotNull(driverNavigationApp.Android.MainActivity._tickPlayer);
        }
    }
}
