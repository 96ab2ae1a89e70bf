/*
 * Binder that hands a locationService instance to clients that bind to it; IsBound is a plain flag
 * that callers set to track their binding.
 */
using System;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using driverNavigationApp.Android.Services;
using DriverNavigationApp.Interfaces;

namespace driverNavigationApp.Android
{
    public class LSBinder : Binder
    {
        protected locationService service;
        public locationService Service
        {
            get { return service; }
        }

        public Boolean IsBound
        {
            get; set;
        }

        public LSBinder(locationService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Returns the same instance as the Service property.
        /// </summary>
        public locationService getLocationService()
        {
            return Service;
        }
    }

}
