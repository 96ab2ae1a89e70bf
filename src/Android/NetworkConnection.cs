/*
 * Reports whether the device has a network connection, using the ConnectivityManager taken from
 * the Forms application context, which each method fetches again on every call. The three checks
 * differ only in which networks count: the active network or either network type, Wi-Fi alone, or
 * mobile alone.
 */
using Android.Net;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(driverNavigationApp.Android.NetworkConnection))]

namespace driverNavigationApp.Android
{
    public class NetworkConnection : INetworkStatus
    {  
        public bool getNetworkConnectionStatus()
        {
            // Starts false, so the result stays false when no check below passes.
            bool isConnected = false;
            ConnectivityManager connectivityManager = (ConnectivityManager)Forms.Context.ApplicationContext.GetSystemService(global::Android.Content.Context.ConnectivityService);
            NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;
            // ActiveNetworkInfo is null when the device has no default network, so the null test
            // must come first.
            if (networkInfo != null && networkInfo.IsConnected)
            {
                isConnected = true;
            }
            // GetNetworkInfo gives null for a network type the device lacks. The ?. makes that
            // count as not connected, for mobile and for Wi-Fi.
            if (connectivityManager.GetNetworkInfo(ConnectivityType.Mobile)?.GetState() == NetworkInfo.State.Connected)
            {
                isConnected = true;
            }
            if (connectivityManager.GetNetworkInfo(ConnectivityType.Wifi)?.GetState() == NetworkInfo.State.Connected)
            {
                isConnected = true;
            }
            // Each check can only set the flag to true, never clear it, so one connected network
            // is enough for a true result.
            return isConnected;
        }

        public bool getWIFIConnectionStatus()
        {
            bool isConnected = false;
            ConnectivityManager connectivityManager = (ConnectivityManager)Forms.Context.ApplicationContext.GetSystemService(global::Android.Content.Context.ConnectivityService);

            // Only Wi-Fi counts here; a connected mobile network still gives false.
            if (connectivityManager.GetNetworkInfo(ConnectivityType.Wifi)?.GetState() == NetworkInfo.State.Connected)
            {  
                isConnected = true;
            }
            return isConnected;
        }

        public bool getConnectionStatus()
        {
            bool isConnected = false;
            ConnectivityManager connectivityManager = (ConnectivityManager)Forms.Context.ApplicationContext.GetSystemService(global::Android.Content.Context.ConnectivityService);

            // Only the mobile network counts here; a connected Wi-Fi network still gives false.
            if (connectivityManager.GetNetworkInfo(ConnectivityType.Mobile)?.GetState() == NetworkInfo.State.Connected)
            {  
                isConnected = true;
            }
            return isConnected;
        }

    }
}
