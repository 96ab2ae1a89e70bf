/*
 * Renders the custom MyMap on Android with Google Maps. On first attach it loads job points and
 * jobs from App.Database and picks a window of at most eight points. With nine or more points,
 * that window starts at the first point whose job is not yet hit. It adds lettered markers, whose
 * icons are looked up by reflection on Resource.Drawable, and then draws the shared allWay
 * polyline. The same attach subscribes to mapChangeNotificatior.regionProprtyChanged, whose
 * handler draws the notifier's route line plus a segment between the first two marked points;
 * Dispose and OnDetachedFromWindow remove that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Maps;
using DriverNavigationApp;
using DriverNavigationApp.Views;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using DriverNavigationApp.AppService;
using DriverNavigationApp.Models;
using DriverNavigationApp.AppService.languageResourses;

[assembly: ExportRenderer(typeof(MyMap), typeof(driverNavigationApp.Android.Services.MapRendererDroid))]

namespace driverNavigationApp.Android.Services
{
	public class MapRendererDroid : MapRenderer
	{
		/// <summary>
		/// Static, so it is shared by every renderer instance and set from outside this class;
		/// OnElementChanged recolours this same options object before drawing it.
		/// </summary>
		public static PolylineOptions allWay { get; set; }
		MapView mapView;
		GoogleMap map;
		MyMap myMap;
		/// <summary>
		/// Sized to every job point, but only indices inside the marked window are filled; the rest
		/// stay null.
		/// </summary>
		LatLng[] Coordinates;

		/// <summary>
		/// An exclusive end index into points rather than a count: with 20 points and a window
		/// starting at 3 it becomes 11, so indices 3 to 10 are marked.
		/// </summary>
		int waypointsCount;
		/// <summary>
		/// Shared cursor: the window search leaves the start index here, the marker loop advances
		/// it, and after the loop it points at any single leftover point.
		/// </summary>
		int i;
		/// <summary>
		/// The first point that gets a marker: the first point of the first job not yet visited.
		/// </summary>
		int firstWaypoint;
		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<View> e)
		{
			base.OnElementChanged(e);

			// Setup runs only when no element was attached before, so this path adds one handler
			// to the static event per attach.
			if (e.OldElement == null)
			{
				// The event is static, so it keeps this renderer referenced until the handler is
				// removed in Dispose or OnDetachedFromWindow.
				mapChangeNotificatior.regionProprtyChanged += mapChangeNotificatior_regionProprtyChanged;


				mapView = Control as MapView;
				map = mapView.Map;
				map.MyLocationEnabled = true;
				myMap = e.NewElement as MyMap;
				List<jobPoint> points;
				List<jobDetails> jobs;


				points = App.Database.GetJobPointsList();
				jobs = App.Database.GetJobsList();

				Coordinates = new LatLng[points.Count];
				// With no points or no jobs nothing is drawn, not even allWay.
				if (points.Count != 0 && jobs.Count != 0)
				{


					// coordenadas
					if (points.Count < 9)
					{
						// Up to eight points are all marked, starting from index 0.
						waypointsCount = points.Count;
						i = 0;
					}
					else
					{
						waypointsCount = 8;
						//update markers start from the first not visited point - LAST VISITED POINT === i+1

						for (int ii = 0; ii < points.Count; ii++)
						{
							// Region is a 1-based job index, so a Region of 0 or above the job
							// count throws here. Example: points 0 to 2 belong to hit jobs and
							// point 3 does not, so i ends at 3; if every point's job is hit, i
							// equals points.Count and no marker is added.
							if (jobs[points[ii].Region - 1].wasHit == false)
							{
								break;
							}
							else
							{
								i = ii + 1;
							}
						}
						//================================

						if ((points.Count - i) > 8)
						{
							waypointsCount = i + 8;
						}
						else
						{
							waypointsCount = points.Count; // все оставшиеся точки
						}
					}



					string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

					// Markers are placed in pairs: i and i+1, then i moves on by 2, from the window
					// start found above. With an odd count the last point is marked on its own below.
					firstWaypoint = i;
					// The header's i++ and the one at the end of the body step two indices per
					// pass. Example: a window of 0 to 4 marks (0,1) and (2,3), leaving i at 4 for
					// the single-marker branch.
					for (; i < waypointsCount - 1; i++)
					{
						string start = "";
						string finish = "";
						string startLabel = "";
						string finishLabel = "";


						Coordinates[i] = new LatLng(points[i].Lat, points[i].Lng);
						Coordinates[i + 1] = new LatLng(points[i + 1].Lat, points[i + 1].Lng);
						// The title is the resource text followed by the marker's index; start and
						// finish then get their own texts.
						start = AppResources.mapPoint + i.ToString();
						finish = AppResources.mapPoint + (i + 1).ToString();

						// Both snippets show the owning job's infoToDisplay, found by the same
						// 1-based Region lookup as in the window search.
						startLabel = jobs[points[i].Region - 1].infoToDisplay;
						finishLabel = jobs[points[i + 1].Region - 1].infoToDisplay;


						// Start and finish refer to the whole route: a window beginning past index
						// 0 never gets the start title, and finish goes only to the route's last
						// point.
						if (i == 0)
						{
							start = AppResources.mapStart;
						}
						if (i + 1 == points.Count - 1)
						{
							finish = AppResources.mapFinish;
						}



						MarkerOptions startOptions = new MarkerOptions();
						startOptions.SetPosition(Coordinates[i]); // координаты начальные (задаём с интернета)
						startOptions.SetTitle(start);
						startOptions.SetSnippet(startLabel);



						MarkerOptions finishOptions = new MarkerOptions();
						finishOptions.SetPosition(Coordinates[i + 1]); // координаты начальные (задаём с интернета)
						finishOptions.SetTitle(finish);
						finishOptions.SetSnippet(finishLabel);

						// Icon names are a colour prefix plus a letter chosen by index. Below 25
						// they are red with letters i and i+1, so i = 24 gives Y and Z. From 26 to
						// 50 they are blue with the index less 26, so i = 26 gives A and B. Beyond
						// that every pair gets blue Y and Z.
						if (i < 25)
						{
							// GetField finds the drawable by name at run time, so a drawable with
							// exactly that name must exist or the lookup throws.
							startOptions.InvokeIcon(BitmapDescriptorFactory.FromResource((int)typeof(Resource.Drawable).GetField("red_Marker" + alphabet[i].ToString()).GetValue(null)));

							finishOptions.InvokeIcon(BitmapDescriptorFactory.FromResource((int)typeof(Resource.Drawable).GetField("red_Marker" + alphabet[i + 1].ToString()).GetValue(null)));
						}
						else if (i < 51)
						{
							startOptions.InvokeIcon(BitmapDescriptorFactory.FromResource((int)typeof(Resource.Drawable).GetField("blue_Marker" + alphabet[i - 26].ToString()).GetValue(null)));

							finishOptions.InvokeIcon(BitmapDescriptorFactory.FromResource((int)typeof(Resource.Drawable).GetField("blue_Marker" + alphabet[i + 1 - 26].ToString()).GetValue(null)));
						}
						else
						{
							startOptions.InvokeIcon(BitmapDescriptorFactory.FromResource((int)typeof(Resource.Drawable).GetField("blue_Marker" + alphabet[24].ToString()).GetValue(null)));

							finishOptions.InvokeIcon(BitmapDescriptorFactory.FromResource((int)typeof(Resource.Drawable).GetField("blue_Marker" + alphabet[25].ToString()).GetValue(null)));

						}

						map.AddMarker(startOptions);
						map.AddMarker(finishOptions);



						i++;
					}
					// Reached when the window holds an odd number of points: the last one is
					// marked alone.
					if (i == waypointsCount - 1)
					{
						Coordinates[i] = new LatLng(points[i].Lat, points[i].Lng);
						MarkerOptions lastOptions = new MarkerOptions();
						lastOptions.SetPosition(Coordinates[i]);
						lastOptions.SetTitle(i == points.Count - 1 ? AppResources.mapFinish : AppResources.mapPoint + i.ToString());
						lastOptions.SetSnippet(jobs[points[i].Region - 1].infoToDisplay);
						// Same naming as the pair loop, with the blue letter capped at Z: i = 30
						// gives blue E.
						string lastIcon = i < 26 ? "red_Marker" + alphabet[i] : "blue_Marker" + alphabet[System.Math.Min(i - 26, 25)];
						lastOptions.InvokeIcon(BitmapDescriptorFactory.FromResource((int)typeof(Resource.Drawable).GetField(lastIcon).GetValue(null)));
						map.AddMarker(lastOptions);
					}
					if (allWay != null)
					{ // лоюавляем маршрут до первой точки
						// InvokeColor changes the shared static options, which are then added as a
						// polyline.
						allWay.InvokeColor(global::Android.Graphics.Color.Blue.ToArgb());
						map.AddPolyline(allWay);
					}
				}
			}
		}




		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only the managed-dispose path unsubscribes; removing a handler that is not
				// attached has no effect, so this and OnDetachedFromWindow can both run.
				mapChangeNotificatior.regionProprtyChanged -= mapChangeNotificatior_regionProprtyChanged;
			}
			base.Dispose(disposing);
		}

		protected override void OnDetachedFromWindow()
		{
			mapChangeNotificatior.regionProprtyChanged -= mapChangeNotificatior_regionProprtyChanged;
			base.OnDetachedFromWindow();
		}

		/// <summary>
		/// Reads the first two marked points, so it needs at least two marked points from
		/// OnElementChanged; otherwise they are out of range.
		/// </summary>
		void mapChangeNotificatior_regionProprtyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Each raise adds two new polylines without removing the earlier ones.
			map.AddPolyline(mapChangeNotificatior.routeLine);

			PolylineOptions toAddLine = new PolylineOptions();
			toAddLine.InvokeColor(global::Android.Graphics.Color.Aqua.ToArgb());
			toAddLine.Add(Coordinates[firstWaypoint]);
			toAddLine.Add(Coordinates[firstWaypoint + 1]);

			map.AddPolyline(toAddLine);
		}


		/// <summary>
		/// Origin is element 0 and destination the last element. The waypoints loop starts at index
		/// 2, so with four points it lists elements 2 and 3, each followed by '|'. An empty array
		/// throws on index 0, and with fewer than three points the parameter string ends in a bare
		/// '&amp;'.
		/// </summary>
		private string getDirectionsUrl(LatLng[] coordinates)
		{
			// Origin in the start point
			string str_origin = "origin=" + coordinates[0].Latitude + "," + coordinates[0].Longitude;

			// Destination is the end point 
			string str_dest = "destination=" + coordinates[coordinates.Length - 1].Latitude + "," + coordinates[coordinates.Length - 1].Longitude;

			//For multiple points 
			string waypoints = "";
			for (int i = 2; i < coordinates.Length; i++)
			{
				LatLng point = coordinates[i];
				if (i == 2)
					waypoints = "waypoints=";
				waypoints += point.Latitude + "," + point.Longitude + "|";
			}

			string sensor = "sensor=false";

			// Building the parameters to the web service 
			string parameters = str_origin + "&" + str_dest + "&" + sensor + "&" + waypoints;



			// Output format 
			string output = "json";

			// Building the url to the web service 
			return App.googleDirections + output + "?" + parameters;
		}

		/// <summary>
		/// Converts each point to a unit vector, averages the vectors and turns the mean back into
		/// latitude and longitude. Example: (0, 0) and (0, 90) give x = 0.5, y = 0.5 and z = 0, so
		/// the result is latitude 0, longitude 45. An empty array divides by zero and yields NaN.
		/// </summary>
		public static LatLng GetCentralGeoCoordinate(LatLng[] geoCoordinates)
		{
			if (geoCoordinates.Length == 1)
			{
				// A single point is returned as it is, skipping the trigonometry.
				return geoCoordinates.Single();
			}

			double x = 0, y = 0, z = 0;

			foreach (LatLng geoCoordinate in geoCoordinates)
			{
				var latitude = geoCoordinate.Latitude * Math.PI / 180;
				var longitude = geoCoordinate.Longitude * Math.PI / 180;

				x += Math.Cos(latitude) * Math.Cos(longitude);
				y += Math.Cos(latitude) * Math.Sin(longitude);
				z += Math.Sin(latitude);
			}

			var total = geoCoordinates.Length;

			x /= total;
			y /= total;
			z /= total;

			var centralLongitude = Math.Atan2(y, x);
			var centralSquareRoot = Math.Sqrt(x * x + y * y);
			var centralLatitude = Math.Atan2(z, centralSquareRoot);


			return new LatLng(centralLatitude * 180 / Math.PI, centralLongitude * 180 / Math.PI);
		}
	}
}
