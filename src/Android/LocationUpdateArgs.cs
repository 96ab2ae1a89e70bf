/*
 * Carries one Android Location as event arguments, set once by the constructor and read through
 * Location.
 */
using System;
using Android.Locations;

namespace driverNavigationApp.Android
{
    public class LocationUpdateArgs : EventArgs
    {
        Location _location;

        public LocationUpdateArgs(Location location)
        {
            _location = location;
        }

        public Location Location
        {
            get { return _location; }
        }
    }
}
