/*
 * Service connection that links a bound location service to the rest of the app.
 * OnServiceConnected keeps the LSBinder, marks it bound, raises ServiceConnected and subscribes to
 * the service's LocationChanged. Each update is then re-raised from this object's own
 * LocationChanged. Stop and OnServiceDisconnected use the stored binder, so one must first be set
 * through the constructor, the Binder property or a connection.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Interop;
using Android.Locations;
using GoogleLocation = Android.Locations.Location;
using Java.Lang;
using Android.Util;

namespace driverNavigationApp.Android.Services.Location
{
    public class LSConnection : global::Java.Lang.Object,IServiceConnection
    {
        protected LSBinder binder; // locationservice binder
        public delegate void locationHandeler(object myObject, LocationUpdateArgs agr);
        /// <summary>
        /// Starting with an empty delegate lets the event be raised without a null check.
        /// </summary>
        public event EventHandler<LSConnectedEventArgs> ServiceConnected = delegate {};
        public event locationHandeler LocationChanged;
        public LSBinder Binder {
            get { return binder; }
            set { binder = value; }
        }
        Log log = new Log();

        public LSConnection(LSBinder binder)
        {
            // A null argument leaves the field unset until OnServiceConnected supplies a binder.
            if (binder != null)
                this.binder = binder;
        }


        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // A binder that isn't an LSBinder is only logged: no event is raised and no updates
            // are subscribed.
            var lsBinder = service as LSBinder;
            if (lsBinder != null)
            {
                binder = lsBinder;
                binder.IsBound = true;
                Console.WriteLine("ServiceConnection OnServiceConnected Called");
                ServiceConnected(this, new LSConnectedEventArgs
                {
                    Binder = service
                });
                // Subscribing happens after ServiceConnected handlers have run.
                binder.Service.LocationChanged += HandleLocationChanged;

            }
            else
            {
                Console.WriteLine("ServiceConnection OnServiceConnected Called with null binder");
            }
        }

        public void Stop()
        {
            Console.WriteLine("Stop Called");
            binder.Service.StopLocationUpdates();
            binder.Service.LocationChanged -= HandleLocationChanged;
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            Console.WriteLine("ServiceConnection OnServiceDisconnected Called");
            binder.IsBound = false;
        }
        public void HandleLocationChanged(object sender, LocationUpdateArgs e)
        {
            // Updates that arrive with no subscriber are dropped.
            if (LocationChanged == null)
            {
                Console.WriteLine("No handlers");
                return;
            }
            LocationChanged(this, e);
        }
    }
}
