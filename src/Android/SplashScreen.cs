/*
 * Launcher activity that initializes Maps and Insights, waits one second, then starts
 * MainActivity.
 */
using Android.App;
using Android.Content.PM;
using Xamarin.Forms;


namespace driverNavigationApp.Android
{
    [Activity(MainLauncher = true
        , Theme = "@style/Theme.Splash"
        , ScreenOrientation = ScreenOrientation.Portrait
        , NoHistory = true
        )
    ]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(global::Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            // When launched onto an existing task, it finishes at once without initializing
            // anything or starting MainActivity.
            if (!IsTaskRoot)
            {
                this.Finish();
                return;
            }
            Xamarin.FormsMaps.Init(this, bundle);
            Xamarin.Insights.Initialize("YOUR_INSIGHTS_API_KEY", this);
            // The sleep blocks the UI thread for one second. NoHistory drops this activity from
            // the back stack once MainActivity is started.
            Java.Lang.Thread.Sleep(1000);
            StartActivity(typeof(MainActivity));
        }
    }
}
