/*
 * Drives locationService through ILocationRequest and Host.DeliverLocation. Tests check the
 * request interval, the routes and markers on the map, geofence arrival and departure, and what
 * reaches the server. Interval tells the light mode (60000) from the heavy one (15000). Tests
 * grant location or refuse it, start with getCurrentLocation, feed fixes, and end with
 * stopTracking.
 */
using System;
using System.Linq;
using AndroidHUD;
using Android.Gms.Location;
using Android.Gms.Maps.Model;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using DriverNavigationApp.Views;
using driverNavigationApp.Android.Services;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace DriverNavigationApp.Tests
{
    public class LocationTests
    {
        /// <summary>
        /// A logged-in user, inserted by the tests that check requests sent to the server.
        /// </summary>
        static readonly LoginDetails Login = new LoginDetails { Id = 0, UniqueCode = "D7", DataPin = "1234", appVersion = "1.0", login = true };

        static void GrantLocation()
        {
            Phone.Granted.Add("android.permission.ACCESS_FINE_LOCATION");
            Phone.Granted.Add("android.permission.ACCESS_COARSE_LOCATION");
        }

        /// <summary>
        /// Single fails unless exactly one locationService is running.
        /// </summary>
        static locationService Service => Host.RunningServices.OfType<locationService>().Single();
        /// <summary>
        /// Reads as 0 when the service has no fused request, meaning GPS did not start.
        /// </summary>
        static long Interval => LocationServices.FusedLocationApi.RequestOf(Service)?.Interval ?? 0;
        static ILocationRequest Location => DependencyService.Get<ILocationRequest>();

        [Fact]
        public void A_granted_location_answer_starts_light_GPS_and_a_denied_one_does_not()
        {
            AppHost.Launch();
            Location.getCurrentLocation("test");
            // A refusal is logged and no updates are requested.
            Assert.True(AppHost.WaitFor(() => AppHost.Log.Contains("Permission to GPS was not granted")));
            Assert.Equal(0, Interval);
            Location.stopTracking("test");

            Phone.GrantOnRequest = true;
            Location.getCurrentLocation("test");
            // A grant on request starts at the light interval, and MainActivity.myService refers
            // to the running service.
            Assert.True(AppHost.WaitFor(() => Interval == 60000));
            Assert.Same(Service, driverNavigationApp.Android.MainActivity.myService);
            Location.stopTracking("test");

            Phone.Granted.Clear();
            // On 5.1 no permission is asked, and updates start with nothing granted.
            Phone.Release = "5.1";
            Location.getCurrentLocation("test");
            Assert.Equal(60000, Interval);
            Location.stopTracking("test");

            // From Android 10 the permission is asked first, as on 6 to 9.
            Phone.Release = "10";
            Phone.GrantOnRequest = false;
            Location.getCurrentLocation("test");
            // Three parts mean the message was logged twice: once above, once here.
            Assert.True(AppHost.WaitFor(() => AppHost.Log.Split("Permission to GPS was not granted").Length == 3));
            Assert.Equal(0, Interval);
            Location.stopTracking("test");
        }

        [Fact]
        public void A_single_coordinate_fills_the_notificator_and_unbinds()
        {
            AppHost.Launch();
            GrantLocation();
            var notificator = new propertyChangeNotificatior();
            // One fix fills myCoordinates as lat,lng and sets App.Lat and App.Lng. The service
            // then stops, leaving no running services.
            Location.getSingleCoordinate(notificator);
            Assert.True(Location.getTaskIsRunning());
            Assert.Equal("Active", Location.getState());

            Host.DeliverLocation(51.5, -0.12);

            Assert.Equal("51.5,-0.12", notificator.myCoordinates);
            Assert.Equal((51.5, -0.12), (App.Lat, App.Lng));
            Assert.False(Location.getTaskIsRunning());
            Assert.Empty(Host.RunningServices);
        }

        [Fact]
        public void Current_location_asks_Directions_for_the_points_and_hands_on_both_lines()
        {
            var activity = AppHost.Launch(db => db.InsertAll(new object[]
            {
                new jobDetails { infoToDisplay = "Airport", infoJobTime = "10:30" },
                new jobPoint { Lat = 51.5, Lng = -0.1, Region = 1 },
                new jobPoint { Lat = 51.6, Lng = -0.2, Region = 1 }
            }));
            GrantLocation();
            Location.getCurrentLocation("test");
            Assert.True(AppHost.WaitFor(() => mapChangeNotificatior.routeLine != null));

            // The region-1 points give origin and destination. The destination is also the only
            // waypoint, followed by a pipe.
            Assert.Equal("?origin=51.5,-0.1&destination=51.6,-0.2&sensor=false&waypoints=51.6,-0.2|", Uri.UnescapeDataString(AppHost.Server.RequestsTo("directions/json")[0].Query));
            var overview = MapRendererDroid.allWay.Points.Select(p => (Math.Round(p.Latitude, 5), Math.Round(p.Longitude, 5))).ToList();
            // allWay keeps the overview path in order and ends with the destination three times.
            Assert.Equal(new[] { (51.5, -0.1), (51.55, -0.15), (51.6, -0.2), (51.6, -0.2), (51.6, -0.2) }, overview);
            var firstLeg = mapChangeNotificatior.routeLine.Points.Take(6).Select(p => (Math.Round(p.Latitude, 5), Math.Round(p.Longitude, 5)));
            // routeLine repeats every point in pairs and has twelve points.
            Assert.Equal(new[] { (51.5, -0.1), (51.5, -0.1), (51.55, -0.15), (51.55, -0.15), (51.6, -0.2), (51.6, -0.2) }, firstLeg);
            Assert.Equal(12, mapChangeNotificatior.routeLine.Points.Count);
            var map = ((Android.Gms.Maps.MapView)activity.Renderers.OfType<MapRendererDroid>().Last().Control).Map;
            // A separate aqua line joins the job's two points.
            Assert.Contains(map.Polylines, p => p.Color == Android.Graphics.Color.Aqua.ToArgb() && p.Points.Count == 2);
            Assert.Contains(map.Polylines, p => p == mapChangeNotificatior.routeLine);

            Host.Pause();
            Host.Resume();
            // allWay is static, so the renderer made after resume can draw it again.
            var reloaded = ((Android.Gms.Maps.MapView)activity.Renderers.OfType<MapRendererDroid>().Last().Control).Map;
            Assert.Contains(reloaded.Polylines, p => p == MapRendererDroid.allWay);
            Location.stopTracking("test");
            Assert.False(Location.getTaskIsRunning());
        }

        [Fact]
        public void Arrival_in_light_mode_swaps_to_heavy_logs_the_fence_and_auto_confirms_on_site()
        {
            AppHost.Launch(db => db.InsertAll(new object[]
            {
                Login,
                new jobDetails { infoToDisplay = "Airport", infoJobTime = "10:30" },
                new jobPoint { Lat = 51.5, Lng = -0.1, Region = 1, Radius = 100, RadiusLeave = 300 }
            }));
            GrantLocation();
            Location.getCurrentLocation("test");
            Host.DeliverLocation(51.52, -0.1);
            Assert.Equal(60000, Interval);
            // 133 m north of the point is outside its 100 m radius at this latitude too.
            Host.DeliverLocation(51.5012, -0.1);
            Assert.Equal(60000, Interval);

            // 0.0004 degrees of latitude is about 44 m, inside the 100 m Radius. The fix counts as
            // arrival: the interval drops to 15000 and the auto on-site countdown starts.
            Host.DeliverLocation(51.5004, -0.1);
            Assert.Equal(15000, Interval);
            Assert.True(App.onSitelAutoDetect);
            Assert.True(AppHost.WaitFor(() => AndHUD.Shared.Header == "Arrived Auto-Initiated"));
            // One trackLog post per fix; only the fix inside the fence carries enterFence 1.
            Assert.True(AppHost.WaitFor(() => AppHost.Requests("api/trackLog") == 3));
            Assert.Contains(AppHost.Server.RequestsTo("api/trackLog"), r => r.Body.Contains("\"Lat\":51.5004") && r.Body.Contains("\"enterFence\":1.0"));
            Assert.Contains(AppHost.Server.RequestsTo("api/trackLog"), r => r.Body.Contains("\"Lat\":51.52") && r.Body.Contains("\"enterFence\":0.0"));

            // Left untapped, the countdown marks the job onSite and sends ONSITE-AUTO; the longer
            // wait allows for it.
            Assert.True(AppHost.WaitFor(() => App.Database.GetJobsList()[0].onSite, 20000));
            Assert.True(AppHost.WaitFor(() => AppHost.Server.RequestsTo("api/message").Any(r => r.Body.Contains("\"data\":\"ONSITE-AUTO\""))));
            Assert.False(AndHUD.Shared.IsShowing);
            Location.stopTracking("test");
        }

        [Fact]
        public void Departure_fires_on_the_fourth_fix_beyond_RadiusLeave_and_a_tap_cancels_it()
        {
            AppHost.Launch(db => db.InsertAll(new object[]
            {
                Login,
                new jobDetails { infoToDisplay = "Airport", infoJobTime = "10:30", onSite = true },
                new jobPoint { Lat = 51.5, Lng = -0.1, Region = 1, Radius = 100, RadiusLeave = 300 }
            }));
            GrantLocation();
            Location.getCurrentLocation("test");
            // Forces heavy tracking as though arrival had already happened.
            Service.GPSSwap("stopLightGPS");
            Assert.Equal(15000, Interval);

            // A fix back within RadiusLeave starts the count again.
            for (int fix = 1; fix <= 3; fix++) Host.DeliverLocation(51.51, -0.1);
            // 0.002 degrees is about 222 m, within the 300 m RadiusLeave, so the three outside
            // fixes before it stop counting.
            Host.DeliverLocation(51.502, -0.1);
            for (int fix = 1; fix <= 3; fix++) Host.DeliverLocation(51.51, -0.1);
            Assert.False(App.POBAutodetected);
            // The fourth straight fix about 1.1 km out sets POBAutodetected and returns to the
            // light interval.
            Host.DeliverLocation(51.51, -0.1);
            Assert.True(App.POBAutodetected);
            Assert.Equal(60000, Interval);
            Assert.True(AppHost.WaitFor(() => AndHUD.Shared.Header == "POB Auto-initiated"));

            AndHUD.Shared.Tap();
            // The tap stops POB-AUTO from being sent, but the track log still records leftFence.
            Assert.True(AppHost.WaitFor(() => AppHost.Log.Contains("POB Auto-initiated COUNTER WAS CANCELLED")));
            Assert.DoesNotContain(AppHost.Server.RequestsTo("api/message"), r => r.Body.Contains("POB-AUTO"));
            Assert.True(AppHost.WaitFor(() => AppHost.Server.RequestsTo("api/trackLog").Any(r => r.Body.Contains("\"leftFence\":1.0"))));

            // A new job list may be auto-detected again; a fix beyond both its region-1 points counts once.
            Push(Control);
            // Heavy mode is forced again because the departure above went back to light.
            Service.GPSSwap("stopLightGPS");
            for (int fix = 1; fix <= 3; fix++) Host.DeliverLocation(51.51, -0.1);
            // Three fixes are still not enough, so the two points did not double the count.
            Assert.False(App.POBAutodetected);
            Host.DeliverLocation(51.51, -0.1);
            Assert.Equal(60000, Interval);
            Assert.True(AppHost.WaitFor(() => AndHUD.Shared.IsShowing && AndHUD.Shared.Header == "POB Auto-initiated"));
            AndHUD.Shared.Tap();
            Location.stopTracking("test");
        }

        [Fact]
        public void A_track_log_the_server_refuses_is_kept_as_bad()
        {
            AppHost.Launch(db => db.Insert(Login));
            GrantLocation();
            // Every dispatch to the server now fails with status 500.
            AppHost.Server.FailDispatch = System.Net.HttpStatusCode.InternalServerError;
            Location.getCurrentLocation("test");
            Host.DeliverLocation(51.5, -0.1, accuracy: 8);
            Assert.True(AppHost.WaitFor(() => App.Database.GetTracklingLogs().Count == 1));
            var log = App.Database.GetTracklingLogs()[0];
            // The refused fix is stored with badLog 1, source GPS and its accuracy.
            Assert.Equal((1, "GPS", 8.0), (log.badLog, log.source, log.Accuracy));
            Location.stopTracking("test");
        }

        [Fact]
        public void Job_buttons_take_their_colour_from_the_minutes_left()
        {
            // Returns early when 25 minutes either side crosses midnight, since HH:mm would wrap
            // to the other day.
            if (DateTime.Now.AddMinutes(25).Date != DateTime.Today || DateTime.Now.AddMinutes(-25).Date != DateTime.Today) return;
            string At(int minutes) => DateTime.Now.AddMinutes(minutes).ToString("HH:mm");
            AppHost.Launch(db => db.InsertAll(new[] { 20, 8, 3, -5, -15 }.Select(m => new jobDetails { infoToDisplay = "Job" + m, infoJobTime = At(m) })));
            GrantLocation();
            Location.getCurrentLocation("test");
            Host.DeliverLocation(51.5, -0.1);

            Color green = Color.FromHex("01B16D"), amber = Color.FromHex("FC9B02"), red = Color.FromHex("B11201");
            var colours = jobScreen.timeColorButtonList.Select(b => (b._buttonOnSite.BackgroundColor, b._buttonPOB.BackgroundColor)).ToList();
            // The on-site button is green at 20 minutes, amber at 8 and red from 3. The POB button
            // is green while the time is ahead, amber 5 minutes after and red 15 minutes after.
            Assert.Equal(new[] { (green, green), (amber, green), (red, green), (red, amber), (red, red) }, colours);
            Location.stopTracking("test");
        }

        /// <summary>
        /// Two jobs; only Airport's first point has Radius and RadiusLeave.
        /// </summary>
        const string Control = "{\"jobs\":[{\"infoToDisplay\":\"Airport\",\"infoJobTime\":\"10:30\",\"points\":[{\"Lat\":51.5,\"Lng\":-0.1,\"Radius\":100,\"RadiusLeave\":300},{\"Lat\":51.6,\"Lng\":-0.2}]}," +
                               "{\"infoToDisplay\":\"Station\",\"infoJobTime\":\"11:00\",\"points\":[{\"Lat\":51.7,\"Lng\":-0.3},{\"Lat\":51.8,\"Lng\":-0.4}]}]}";

        /// <summary>
        /// Sends the payload as the Control extra of a GCM receive broadcast.
        /// </summary>
        static void Push(string message) => Host.SendBroadcast(new Android.Content.Intent("com.google.android.c2dm.intent.RECEIVE").PutExtra("Control", message));

        /// <summary>
        /// Lists title, snippet and icon name for each marker on the newest map renderer.
        /// </summary>
        static (string title, string snippet, string icon)[] Markers(Xamarin.Forms.Platform.Android.FormsApplicationActivity activity) =>
            ((Android.Gms.Maps.MapView)activity.Renderers.OfType<MapRendererDroid>().Last().Control).Map.Markers.Select(m => (m.Title, m.Snippet, m.Icon.Name)).ToArray();

        [Fact]
        public void The_map_marks_up_to_eight_upcoming_points_with_letters()
        {
            var activity = AppHost.Launch(db => db.InsertAll(new object[]
            {
                new jobDetails { infoToDisplay = "Airport" }, new jobDetails { infoToDisplay = "Station" },
                new jobPoint { Lat = 51.5, Lng = -0.1, Region = 1 }, new jobPoint { Lat = 51.6, Lng = -0.2, Region = 1 },
                new jobPoint { Lat = 51.7, Lng = -0.3, Region = 2 }, new jobPoint { Lat = 51.8, Lng = -0.4, Region = 2 }
            }));
            // Labels run Start, Point n, Finish with letters A onward, and each snippet is the job
            // of the point's region.
            Assert.Equal(new[] { ("Start", "Airport", "red_MarkerA"), ("Point 1", "Airport", "red_MarkerB"), ("Point 2", "Station", "red_MarkerC"), ("Finish", "Station", "red_MarkerD") }, Markers(activity));

            // Ten points, two per region, one region per job.
            var ten = Enumerable.Range(0, 10).Select(i => new jobPoint { Lat = 50 + i * 0.1, Lng = 0, Region = i / 2 + 1 });
            activity = AppHost.Launch(db => { db.InsertAll(Enumerable.Range(1, 5).Select(j => new jobDetails { infoToDisplay = "Job" + j })); db.InsertAll(ten); });
            // Only the first eight points are marked.
            Assert.Equal("ABCDEFGH", string.Concat(Markers(activity).Select(m => m.icon.Last())));

            activity = AppHost.Launch(db => { db.InsertAll(Enumerable.Range(1, 5).Select(j => new jobDetails { infoToDisplay = "Job" + j, wasHit = j == 1 })); db.InsertAll(ten); });
            // Job 1 has wasHit, so its two points are skipped and the letters run from C to J.
            Assert.Equal("CDEFGHIJ", string.Concat(Markers(activity).Select(m => m.icon.Last())));

            activity = AppHost.Launch(db => db.InsertAll(new object[] { new jobDetails { infoToDisplay = "Airport" }, new jobPoint { Lat = 51.5, Lng = -0.1, Region = 1 }, new jobPoint { Lat = 51.6, Lng = -0.2, Region = 1 }, new jobPoint { Lat = 51.7, Lng = -0.3, Region = 1 } }));
            // With one job, its middle point is Point 1 and the last is Finish.
            Assert.Equal(new[] { ("Start", "red_MarkerA"), ("Point 1", "red_MarkerB"), ("Finish", "red_MarkerC") }, Markers(activity).Select(m => (m.title, m.icon)));

            // Jobs pushed after the launch, also after a close with back and a reopen: the maps made with no points are
            // disposed with the old screen or detached with the destroyed activity.
            foreach (bool reopen in new[] { false, true })
            {
                activity = AppHost.Launch();
                if (reopen)
                {
                    Host.Destroy(Host.Current);
                    activity = (Xamarin.Forms.Platform.Android.FormsApplicationActivity)Host.Start();
                }
                GrantLocation();
                Push(Control);
                Location.getCurrentLocation("test");
                Assert.True(AppHost.WaitFor(() => AppHost.Log.Contains("Android Location task N:") && mapChangeNotificatior.routeLine != null));
                Assert.DoesNotContain("Android Location task failed", AppHost.Log);
                // Single requires the shown activity to hold just one map renderer.
                var shown = ((Android.Gms.Maps.MapView)activity.Renderers.OfType<MapRendererDroid>().Single().Control).Map;
                Assert.Contains(shown.Polylines, p => p == mapChangeNotificatior.routeLine);
                // The aqua line joins Airport's two points from the pushed payload.
                Assert.Contains(shown.Polylines, p => p.Color == Android.Graphics.Color.Aqua.ToArgb() && p.Points.Select(c => c.Latitude).SequenceEqual(new[] { 51.5, 51.6 }));
                Location.stopTracking("test");
            }
        }

        [Fact]
        public void The_central_coordinate_averages_on_the_sphere()
        {
            var single = new LatLng(10, 20);
            // One point is returned as the same object.
            Assert.Same(single, MapRendererDroid.GetCentralGeoCoordinate(new[] { single }));
            // Plain averaging of 179 and -179 gives 0; on the sphere the midpoint is 180, with
            // either sign, hence Abs.
            var across = MapRendererDroid.GetCentralGeoCoordinate(new[] { new LatLng(0, 179), new LatLng(0, -179) });
            Assert.Equal((0.0, 180.0), (Math.Round(across.Latitude, 6), Math.Round(Math.Abs(across.Longitude), 6)));
            // Latitude 80 on opposite meridians averages to the pole, not to 80.
            var pole = MapRendererDroid.GetCentralGeoCoordinate(new[] { new LatLng(80, 0), new LatLng(80, 180) });
            Assert.Equal(90.0, Math.Round(pole.Latitude, 6));
        }
    }
}
