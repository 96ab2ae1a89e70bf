[assembly: Xamarin.Forms.Dependency(typeof(driverNavigationApp.Android.location))]

namespace driverNavigationApp.Android
{
    using DriverNavigationApp.Interfaces;
    using System;
    using global::Android.Content;
    using Xamarin.Forms;
    using driverNavigationApp.Android.Services;
    using driverNavigationApp.Android.Services.Location;
    using global::Android.OS;
    using global::Android.App;
    using DriverNavigationApp.Views;
    using global::Android.Gms.Maps;
    using global::Android.Gms.Maps.Model;
    using global::Android.Graphics;
    using Leg = DriverNavigationApp.Models.Leg;
    using System.Collections.Generic;
    using DriverNavigationApp.Models;
    using System.Threading.Tasks;
    using DriverNavigationApp;
    using System.Collections;
    using IEnumerator = System.Collections.IEnumerator;
    using LatLng = global::Android.Gms.Maps.Model.LatLng;
    using global::Android.Locations;
    using global::Android.Gms.Common.Apis;
    using global::Android.Gms.Location;
    using DriverNavigationApp.ViewModels;
    using driverNavigationApp.Droid;
    using global::Android.Support.V4.Content;
    using global::Android.Content.PM;
    using global::Android.Support.V4.App;
    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;
    using DriverNavigationApp.AppService;

    /// <summary>
    /// Binds to locationService for location updates. isBound records whether a binding is held.
    /// </summary>
    public class location : Java.Lang.Object, ILocationRequest
    {
        // Event handler to delegate location updates to when using a foreground service
        public delegate void LocationChanged();

        // Hold a reference to the service connection so we can unbind from it later (when tracking is no longer needed)
        // This is the bridge between the Activity and the Service
        private bool isBound = false;

        // Make these two variables global so we can make sure we are properly disabling GPS when needed
        public static bool singleLocTask = false;
        private propertyChangeNotificatior _getCountry;
        public String getState()
        {
            return App.status;
        }

        Log writeLog = new Log();     
        int counter = 0;

        //A connection object that provides access to a bound service's .NET object, allowing us to interact with it directly
        LSConnection connection = new LSConnection(null);

        // An intent used to specify the background service that will record GPS in the background
        Intent locationServiceIntent = new Intent(Forms.Context, typeof(locationService));
        
        public void continueBackgroundGPS(String r)
        {
          
        }

        /// <summary>
        /// Binds to the LocationServiceDemo service and registers a handler for the LocationChangedEvent.
        /// </summary>
        /// <remarks>
        /// If the Service is already running, no new service is created, but we still need to bind to it 
        /// and request updates to UI. This is the bridge between the Service and the Activity class.
        /// </remarks>
        /// 
        public void getSingleCoordinate(propertyChangeNotificatior getCountry)
        {
            BindService();
            _GetCountry = getCountry;
            // singleLocTask is static and therefore shared by all instances. The next update is
            // consumed once and then the service is unbound.
            singleLocTask = true; //getting the country so that the GPS shuts off
        }

        public bool getTaskIsRunning() 
        {
            return this.isBound;
        }
		
		// Event property
        public propertyChangeNotificatior _GetCountry
        {
            get{
                return _getCountry;
            }
            set{
                _getCountry = value;
            }
                     
        }
        public void getCurrentLocation(string version)
        {
            BindService();

            // The route is fetched on a thread-pool task, and counter numbers the runs in the log.
            // With no job points, nothing is requested.
            Task.Run(async () => 
            {
                writeLog.addRecord("location.cs¦Android Location task N:" + counter);

                List<jobPoint> listOfCoordinates = App.Database.GetJobPointsList();
                if (listOfCoordinates.Count != 0)
                {
                    string response = await App.getHTTPResponse(this.getDirectionsUrl(listOfCoordinates));
                    var googleData = Newtonsoft.Json.JsonConvert.DeserializeObject<googleDataModel>(response);
                    PolylineOptions line = new PolylineOptions();
                    line.InvokeColor(global::Android.Graphics.Color.Blue);

                    foreach (Route route in googleData.routes)
                    {
                        foreach (Leg theLeg in route.legs)
                        {
                            line.Add(new LatLng(theLeg.start_location.lat, theLeg.start_location.lng));

                            foreach (var step in theLeg.steps)
                            {
                                line.Add(new LatLng(step.start_location.lat, step.start_location.lng));
                                line.Add(new LatLng(step.end_location.lat, step.end_location.lng));
                            }

                            line.Add(new LatLng(theLeg.end_location.lat, theLeg.end_location.lng));
                        }
                    }
                    // MapRendererDroid.allWay gets the decoded overview polyline of the first
                    // route only, when there is one.
                    if (googleData.routes.Count != 0)
                        Services.MapRendererDroid.allWay = decodePoly(googleData.routes[0].overview_polyline.points);
                    mapChangeNotificatior.routeLine = line;
                }
                counter++;
            }).ContinueWith(task => writeLog.addRecord("location.cs¦Android Location task failed: " + task.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
        }
        
        /// <summary>
        /// coordinates must not be empty. For points A, B, C the query is
        /// origin=A&amp;destination=C&amp;sensor=false&amp;waypoints=B|C|. With one point,
        /// waypoints stays empty and the query ends in "&amp;".
        /// </summary>
        private string getDirectionsUrl(List<jobPoint> coordinates)
        {
            string origin = ("origin=" + coordinates[0].Lat + "," + coordinates[0].Lng);
            string destination = ("destination=" + coordinates[(coordinates.Count - 1)].Lat + "," + coordinates[(coordinates.Count - 1)].Lng);
            string sensor = ("sensor=false");
            string waypoints = "";

            for (int x = 1; x < coordinates.Count; x++)
            {
                jobPoint point = coordinates[x];
                if (x == 1)
                {
                    waypoints = "waypoints=";
                }
                waypoints += (point.Lat + "," + point.Lng + "|");
            }
            string _params = origin + "&" + destination + "&" + sensor + "&" + waypoints;
            string output = "json";
            return (App.googleDirections + output + "?" + _params);
        }
              
        /// <summary>
        /// Each point is two varints, latitude then longitude. Each one is a signed delta from the
        /// previous point, in units of 1e-5 degrees.
        /// </summary>
        private PolylineOptions decodePoly(string encoded)
        {
            PolylineOptions polyline = new PolylineOptions();
            int index = 0;
            int len = encoded.Length;
            int lat = 0, lng = 0;
            while (index < len)
            {
                int b, shift = 0, result = 0;

                do
                {
                    // Each character minus 63 carries five data bits, least significant first. The
                    // 0x20 bit means more chunks follow.
                    b = encoded[index++] - 63;
                    result |= (b & 0x1f) << shift;
                    shift += 5;
                } while (b >= 0x20);
                // The low bit marks a negative value: result 2 gives 1, and result 3 gives -2.
                int dlat = ((result & 1) != 0 ? ~(result >> 1) : (result >> 1));
                lat += dlat;
                shift = 0;
                result = 0;
                do
                {
                    b = encoded[index++] - 63;
                    result |= (b & 0x1f) << shift;
                    shift += 5;
                } while (b >= 0x20);
                int dlng = ((result & 1) != 0 ? ~(result >> 1) : (result >> 1));
                lng += dlng;

                // For example, lat 3850000 becomes 38.5 degrees.
                global::Android.Gms.Maps.Model.LatLng p = new global::Android.Gms.Maps.Model.LatLng(lat / 1E5, lng / 1E5);
                polyline.Add(p);
            }

            return polyline;
        }

        public void stopTracking(string fromWhere)
        {
            UnbindService();
        }

        /// <summary>
        /// Instanciates a new LocationServiceDemo object in memory and binds <c>connection</c> to it.
        /// The LocationChanged event will be handled through the <c>connection</c> object. This method
        /// will be triggered when a service is already running, so the tracking will resume after a phone rotation.
        /// You need this so the application doesnt stop tracking after rotation, because nothing is unbound and it acts
        /// like a brand new service is started.
        /// 
        /// </summary>
        public void BindService()
        {
            // AutoCreate starts the service if it is not running. Like the binding of this one
            // connection, HandleLocationChanged2 is subscribed once, and UnbindService releases both.
            Forms.Context.BindService(locationServiceIntent, connection, Bind.AutoCreate);
            isBound = true;

            connection.LocationChanged -= new LSConnection.locationHandeler(HandleLocationChanged2);
            connection.LocationChanged += new LSConnection.locationHandeler(HandleLocationChanged2);
        }

        /// <summary>
        /// Unbinds the current activity from the Service, but does not issue the instruction to kill the service.
        /// This allows you to resubscribe to the locaiton updates multiple times throughout the activity's lifecycle.
        /// </summary>
        public void UnbindService()
        {
            // Unless a binding is held and Forms.Context is set, this only logs.
            if (isBound && Forms.Context!=null) 
            {
                // A new delegate for the same method and target compares equal to the earlier one,
                // so this removes that subscription.
                connection.LocationChanged -= new LSConnection.locationHandeler(HandleLocationChanged2);
                Forms.Context.UnbindService(connection);
                connection.Stop();
                isBound = false;
                writeLog.addRecord("location.cs¦Try to unbound");
            }
            else
            {
                writeLog.addRecord("location.cs¦location.cs¦Service is not bound - cannot unsubscribe");
            }
        }

        public string[] regionToDisplay()
        {
            return null;
        }

        /// <summary>
        /// Handles the LocationChangedEvent on the UI by updating the latitiude and longitude
        /// </summary>
        /// <param name="sender">    Event sender </param>
        /// <param name="e">Args used to access lat, long, date and accuracy. Date is in milliseconds since UTC time started</param>
        public void HandleLocationChanged2(object sender, LocationUpdateArgs e)
        {
            global::Android.Locations.Location location = e.Location;

            // In single-shot mode, the first update fills _GetCountry and App.Lat/Lng, then
            // unbinds. Otherwise the update is only logged.
            if (singleLocTask)
            {
                _GetCountry.myCoordinates = location.Latitude + "," + location.Longitude;
                App.Lat = location.Latitude; App.Lng = location.Longitude;
                UnbindService();
                singleLocTask = false;
            }
            writeLog.addRecord("location.cs¦1. Coordinates from LOCATION:" + location.Latitude);

        }
    }
}
