/*
 * Carries the IBinder received on connection to LSConnection's ServiceConnected handlers.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace driverNavigationApp.Android.Services.Location
{
    public class LSConnectedEventArgs
    {
       public IBinder Binder { get; set; } 
    }
}
