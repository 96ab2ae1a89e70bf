/*
 * Replaces the renderer for every NavigationPage so that the action bar shows a transparent icon
 * instead of the app icon.
 */
using Android.App;
using Android.Graphics.Drawables;
using driverNavigationApp.Android.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(customNavigationPage))]

namespace driverNavigationApp.Android.Services
{
    public class customNavigationPage : NavigationRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            RemoveAppIconFromActionBar();
        }

        /// <summary>
        /// Runs after the base renderer on each element change. Context must be an Activity with an
        /// ActionBar; otherwise the cast or SetIcon throws.
        /// </summary>
        private void RemoveAppIconFromActionBar()
        {
           ((Activity) Context).ActionBar.SetIcon(
                new ColorDrawable(Color.Transparent.ToAndroid()));
        }
    }
}
