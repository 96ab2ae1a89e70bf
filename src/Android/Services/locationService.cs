/*
 * Runs as a background Android service that tracks the device's position through the Google Play
 * services fused location API. OnCreate builds and connects the client; OnConnected checks the
 * providers and, on Android 6 or later, the fine-location permission, then starts light updates.
 * Each fix is raised through LocationChanged. Unless a single-location task is set, each fix also
 * recolours job buttons by time left, checks fences around the stored job points and posts a
 * tracking log. In light mode, entering a point's radius publishes the arriving region and swaps
 * to 15-second heavy updates. In heavy mode, repeated fixes beyond region 1's leave radius publish
 * a departure and swap back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Android.Gms.Location;
using Android.Locations;
using Android.Gms.Common.Apis;
using Android.Support.V4.Content;

using Location = Android.Locations.Location;
using Android.Net;
using System.Net.Http;
using DriverNavigationApp;
using DriverNavigationApp.Views;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using System.Threading.Tasks;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin;
using DriverNavigationApp.AppService.languageResourses;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using DriverNavigationApp.AppService;

namespace driverNavigationApp.Android.Services
{
	//http://docs.xamarin.com/guides/cross-platform/application_fundamentals/backgrounding/part_3_android_backgrounding/

	[Service]
	public class locationService : Service, GoogleApiClient.IOnConnectionFailedListener, GoogleApiClient.IConnectionCallbacks, global::Android.Gms.Location.ILocationListener
	{
		private Log writeLog = new Log();

		/// <summary>
		/// Subscribers get each fix wrapped in LocationUpdateArgs; with none attached, the fix is
		/// only logged.
		/// </summary>
		public delegate void locationHandeler(object myObject, LocationUpdateArgs agr);
		public event locationHandeler LocationChanged;
		private LocationRequest locRequest;
		/// <summary>
		/// Static mode flag: true after light updates start and false after heavy ones;
		/// DistanceToTargetCheck reads it to choose between the arrival and departure checks.
		/// </summary>
		public static bool gpsLight;

		SendHttpRequest sendHttpRequest;

		/// <summary>
		/// Both are used as 0/1 flags: DistanceToTargetCheck sets one to 1 when a fence is entered
		/// or left, and SendLog copies it into the log and then clears it.
		/// </summary>
		double enterFence;
		double leftFence;

		/// <summary>
		/// False before OnCreate has built the client; otherwise it reports the client's live
		/// connection state.
		/// </summary>
		public bool isLocationsConnected()
		{
			if (GoogleApiClient == null)
				return false;
			else
				return GoogleApiClient.IsConnected;
		}

		/// <summary>
		/// Created in OnCreate; the start, stop and swap methods dereference it, so they assume
		/// OnCreate has run.
		/// </summary>
		private GoogleApiClient GoogleApiClient;

		double[] thisTrackingDistance;
		private LocationManager locMgr;
		/// <summary>
		/// Counts consecutive fixes beyond region 1's leave radius in heavy mode; any fix that is
		/// not beyond it resets the count to 0.
		/// </summary>
		private int hittingOutsideRegion3Times;

		public override void OnCreate()
		{
			base.OnCreate();
			writeLog.addRecord("OnCreate called in the Location Service");
			locRequest = new LocationRequest();
			sendHttpRequest = new SendHttpRequest();

			GoogleApiClient = new GoogleApiClient.Builder(global::Android.App.Application.Context)
				.AddConnectionCallbacks(this)
				.AddOnConnectionFailedListener(this)
				.AddApi(LocationServices.Api)
				.Build();
			// Connect is asynchronous; updates begin in OnConnected, not here.
			GoogleApiClient.Connect();
		}

		public override StartCommandResult OnStartCommand(global::Android.Content.Intent intent, StartCommandFlags flags, int startId)
		{
			// Sticky asks Android to recreate the service after the system kills it.
			return StartCommandResult.Sticky;
		}




		public void OnConnected(global::Android.OS.Bundle bundle)
		{
			writeLog.addRecord("LocationClient Now connected to client");
			// "location" is the system service name for the location manager.
			locMgr = GetSystemService("location") as LocationManager;
			string gpsProv = LocationManager.GpsProvider;
			string netwProv = LocationManager.NetworkProvider;

			// With both the GPS and network providers off, the user is only shown a dialog; the
			// method carries on regardless.
			if (!locMgr.IsProviderEnabled(gpsProv) && !locMgr.IsProviderEnabled(netwProv))
			{
				ProgressDialog.Show(Xamarin.Forms.Forms.Context, "GPS/Network Error", "Please enable Settings/Location services ON on your device ", true, true);
			}

			string Version = global::Android.OS.Build.VERSION.Release;
			writeLog.addRecord("locationService.cs¦Full version: " + Version);
			// Only the major version is kept, so "7.1.1" gives 7 and "10" gives 10; a release
			// starting with a non-digit would make int.Parse throw.
			string majorVersion = Version.Split('.')[0];
			writeLog.addRecord("locationService.cs¦CutVersion:" + majorVersion);
			// From Android 6 onward location is a runtime permission, so the grant is checked;
			// earlier releases go straight to light updates.
			if (int.Parse(majorVersion) > 5)
			{
				if (ContextCompat.CheckSelfPermission(Xamarin.Forms.Forms.Context, global::Android.Manifest.Permission.AccessFineLocation)
						== global::Android.Content.PM.Permission.Granted)
				{
					// The permission is already held, so 60-second updates start and the method
					// returns before any request is made.
					StartLightGPS();
					return;
				}

				permissionsStatus myPermissions = new permissionsStatus();
				// The request runs on a background task through the permissions plugin, after this
				// service is published in MainActivity.myService; this branch only logs whether
				// location was granted.
				Task.Run(async () =>
				{
					DependencyService.Get<IReadFiles>().addRecord("Location");
					MainActivity.myService = this;
					//	refresh status of all the permissions
					myPermissions = await App.statPermission.GetPermissions(Permission.Location);


					if (myPermissions.locationPerm == PermissionStatus.Granted)
					{
						writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
						writeLog.addRecord("locationService.cs¦!!!                   Permission to GPS is granted!!!!                      !!!");
						writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
					}
					else
					{
						writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
						writeLog.addRecord("locationService.cs¦!!! Permission to GPS was not granted!!!! Could not provide GPS without it! !!!");
						writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
					}
				});
			}
			else
			{
				writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
				writeLog.addRecord("locationService.cs¦!!!                          StartLightGPS();                               !!!");
				writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
				StartLightGPS();
				return;
			}
		}

		/// <summary>
		/// Each bind returns a new LSBinder built around this service instance.
		/// </summary>
		public override global::Android.OS.IBinder OnBind(global::Android.Content.Intent intent)
		{
			LSBinder binder = new LSBinder(this);
			writeLog.addRecord("Client now bound to Location service");
			return binder;
		}





		#region IOnConnectionFailedListener implementation

		/// <summary>
		/// Both callbacks are left empty, so a suspended or failed connection is neither logged nor
		/// retried here.
		/// </summary>
		public void OnConnectionSuspended(int cause)
		{
		}

		public void OnConnectionFailed(global::Android.Gms.Common.ConnectionResult result)
		{
		}

		#endregion

		public void OnDisconnected()
		{
			writeLog.addRecord("LocationClient Now disconnected from client");
		}

		public void OnConnectionFailed(global::Android.OS.Bundle bundle)
		{
			writeLog.addRecord("LocationClient Connection failed, attempting to reach google play services");
		}

		public void OnLocationChanged(global::Android.Locations.Location location)
		{
			writeLog.addRecord("locationService.cs¦Service: Location Lat" + location.Latitude);
			writeLog.addRecord("locationService.cs¦Service: Location Lng" + location.Longitude);
			writeLog.addRecord("locationService.cs¦Service: Location Provider" + location.Provider);
			if (location != null)
			{
				LocationUpdateArgs arg = new LocationUpdateArgs(location);

				if (LocationChanged == null)
				{
					writeLog.addRecord("locationService.cs¦No handlers");
				}
				else
				{
					LocationChanged(this, arg);
				}

				// With singleLocTask set, only the event fires. Otherwise DistanceToTargetCheck
				// runs before SendLog, so fence flags set by this fix go out in this fix's log.
				if (!driverNavigationApp.Android.location.singleLocTask)
				{
					ActionButtonColorChange();
					DistanceToTargetCheck(location);
					SendLog(location);
				}
			}
		}

		/// <summary>
		/// Asks for a fix every 60 s and no more often than every 30 s, at high accuracy, on the
		/// shared locRequest. If the client is not connected, only a log line is written and
		/// gpsLight keeps its value.
		/// </summary>
		public void StartLightGPS()
		{
			writeLog.addRecord("Start Location Updates called");
			if (GoogleApiClient.IsConnected)
			{
				gpsLight = true;
				locRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
				locRequest.SetFastestInterval(1000 * 30);  // Extended in case PowerSave is on.
				locRequest.SetInterval(1000 * 60);
				LocationServices.FusedLocationApi.RequestLocationUpdates(GoogleApiClient, locRequest, this);
				writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
				writeLog.addRecord("locationService.cs¦!!!    StartLightGPS()  =>  GoogleApiClient.IsConnected = TRUE            !!!");
				writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
			}
			else
			{
				writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
				writeLog.addRecord("locationService.cs¦!!!    StartLightGPS()  =>  GoogleApiClient.IsConnected = FALSE             !!!");
				writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
			}

		}

		/// <summary>
		/// Works like StartLightGPS, but with both intervals at 15 s and gpsLight set to false.
		/// </summary>
		public void StartHeavyGPS()
		{
			writeLog.addRecord("Start Location Updates called");
			if (GoogleApiClient.IsConnected)
			{
				gpsLight = false;
				locRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
				locRequest.SetFastestInterval(1000 * 15);  // Extended in case PowerSave is on.
				locRequest.SetInterval(1000 * 15);
				LocationServices.FusedLocationApi.RequestLocationUpdates(GoogleApiClient, locRequest, this);
				writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
				writeLog.addRecord("locationService.cs¦!!!      StartHeavyGPS() => GoogleApiClient.IsConnected = TRUE           !!!");
				writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
			}
			else
			{
				writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
				writeLog.addRecord("locationService.cs¦!!!      StartHeavyGPS() => GoogleApiClient.IsConnected = FALSE             !!!");
				writeLog.addRecord("locationService.cs¦!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
			}

		}

		/// <summary>
		/// Command names the mode being left: "stopLightGPS" swaps to heavy and "stopHeavyGPS"
		/// swaps to light; any other string, or a disconnected client, does nothing.
		/// </summary>
		public void GPSSwap(string Command)
		{
			if (GoogleApiClient.IsConnected)
			{
				if (Command.Equals("stopLightGPS"))
				{
					stopToSwap();
					StartHeavyGPS();
				}

				if (Command.Equals("stopHeavyGPS"))
				{
					stopToSwap();
					StartLightGPS();
				}
			}
		}

		/// <summary>
		/// Removes this listener's updates but keeps the client connected, so a Start method can
		/// follow at once.
		/// </summary>
		public void stopToSwap()
		{
			LocationServices.FusedLocationApi.RemoveLocationUpdates(GoogleApiClient, this);
		}

		/// <summary>
		/// Also disconnects the client, after which the Start and swap methods only log until the
		/// client is connected again.
		/// </summary>
		public void StopLocationUpdates()
		{
			writeLog.addRecord("Stop Location Updates called");
			if (GoogleApiClient.IsConnected)
			{
				LocationServices.FusedLocationApi.RemoveLocationUpdates(GoogleApiClient, this);
				GoogleApiClient.Disconnect();
			}

		}

		/// <summary>
		/// For every job, compares its HH:mm time with now; ParseExact with a time-only format
		/// takes today's date. Later checks override earlier ones, so the last matching threshold
		/// wins. The same index is used in timeColorButtonList, so that list needs at least as many
		/// entries as JobList.
		/// </summary>
		public void ActionButtonColorChange()
		{
			if (jobScreen.JobList != null && jobScreen.timeColorButtonList != null)
				if (jobScreen.timeColorButtonList.Count != 0 && jobScreen.JobList.Count != 0)
					for (int i = 0; i < jobScreen.JobList.Count; i++)
					{
						if (!string.IsNullOrEmpty(jobScreen.JobList[i].infoJobTime.ToString())) { 
							DateTime dateEstimated = DateTime.ParseExact(jobScreen.JobList[i].infoJobTime.ToString(), "HH:mm", System.Globalization.CultureInfo.InvariantCulture);

							TimeSpan leftTime = dateEstimated - DateTime.Now;

							// Example: a job time of 14:30 checked at 14:22 leaves 8 minutes, so
							// the second check applies FC9B02; at 14:27, with 3 minutes left, the
							// third check overrides it with B11201.
							if (leftTime.TotalMinutes > 10)
							{
								setTheColour(jobScreen.timeColorButtonList[i], Color.FromHex("01B16D"));
							}

							if (leftTime.TotalMinutes <= 10)
							{
								setTheColour(jobScreen.timeColorButtonList[i], Color.FromHex("FC9B02"));
							}
							if (leftTime.TotalMinutes <= 5)
							{
								setTheColour(jobScreen.timeColorButtonList[i], Color.FromHex("B11201"));
							}
							// After setTheColour, the POB button gets its own thresholds. At 3
							// minutes late (-3) it ends with FC9B02, while the other buttons have
							// B11201. At exactly 0, FC9B02 overrides 01B16D.
							if (jobScreen.timeColorButtonList[i]._buttonPOB != null)
							{
								if (leftTime.TotalMinutes >= 0)
								{
									jobScreen.timeColorButtonList[i]._buttonPOB.BackgroundColor = Color.FromHex("01B16D");
								}

								if (leftTime.TotalMinutes <= 0)
								{
									jobScreen.timeColorButtonList[i]._buttonPOB.BackgroundColor = Color.FromHex("FC9B02");
								}

								if (leftTime.TotalMinutes <= -10)
								{
									jobScreen.timeColorButtonList[i]._buttonPOB.BackgroundColor = Color.FromHex("B11201");
								}
							}
						}
					}
		}

		/// <summary>
		/// Applies one colour to each of the job's five buttons that exists, skipping null ones.
		/// </summary>
		public void setTheColour(timeBasedColoringButton button, Color color_To_setup)
		{
			if (button._buttonArrived != null)
				button._buttonArrived.BackgroundColor = color_To_setup;

			if (button._buttonDeparted != null)
				button._buttonDeparted.BackgroundColor = color_To_setup;

			if (button._buttonJobFinished != null)
				button._buttonJobFinished.BackgroundColor = color_To_setup;

			if (button._buttonOnSite != null)
				button._buttonOnSite.BackgroundColor = color_To_setup;

			if (button._buttonPOB != null)
				button._buttonPOB.BackgroundColor = color_To_setup;

		}



		/// <summary>
		/// Reloads all job points from the database on every fix and walks them in order.
		/// </summary>
		public void DistanceToTargetCheck(global::Android.Locations.Location currentCoordinates)
		{
			int firedPointsCount = 0;
			int enterFence_number = 0;
			bool outsideLeaveRadius = false;
			List<jobPoint> pointsList;

			pointsList = App.Database.GetJobPointsList();

			try
			{
				for (int i = 0; i < pointsList.Count; i++)
				{
					// The distance is in metres and is compared directly with the point's Radius
					// and RadiusLeave, so those must be in the same unit.
					double trackingDistance = DistanceBetween(currentCoordinates, pointsList[i]);

					writeLog.addRecord("locationService.cs¦+++ TrackDistance: " + trackingDistance);
					writeLog.addRecord("locationService.cs¦+++++ locationService.gpsLight: " + gpsLight);
					// Light mode: the first point whose radius holds the fix publishes its region
					// and stops the loop, leaving enterFence_number at 1 for the swap to heavy
					// below.
					if (trackingDistance <= pointsList[i].Radius && gpsLight == true)
					{

						enterFence_number++;
						propertyChangeNotificatior.currentPointRegionArriving = pointsList[i].Region;
						break;
					}
					else if (trackingDistance <= pointsList[i].Radius && gpsLight == false && jobScreen.JobList.Count != 0 && jobScreen.JobList[0].onSite == false && App.onSitelAutoDetect == false)
					{
						propertyChangeNotificatior.currentPointRegionArriving = pointsList[i].Region;
					}
					writeLog.addRecord("locationService.cs¦___1___ trackingDistance(" + trackingDistance + ") >= pointsList[i].Radius(" + pointsList[i].Radius + ") && !locationService.gpsLight(" + !gpsLight + ")");
					if (trackingDistance >= pointsList[i].Radius && gpsLight == false)
					{
						writeLog.addRecord("locationService.cs¦___1____ Went throug 1st check________");
						writeLog.addRecord("locationService.cs¦___2___ trackingDistance(" + trackingDistance + ") >= pointsList[i].Radius(" + pointsList[i].Radius + ") && App.POBAutodetected(" + App.POBAutodetected + ") ");
						// Each fix counts once, however many region-1 points it is beyond.
						if (trackingDistance >= pointsList[i].RadiusLeave && App.POBAutodetected == false && pointsList[i].Region == 1 && !outsideLeaveRadius)
						{
							outsideLeaveRadius = true;
							writeLog.addRecord("locationService.cs¦___2____ Went throug 2nd check____" + hittingOutsideRegion3Times);
							// The count must already be 3 here. Starting from 0, the first three
							// qualifying fixes raise it to 3, and the fourth publishes the
							// departure and resets it.
							if (hittingOutsideRegion3Times == 3)
							{
								writeLog.addRecord("locationService.cs¦___3____ POB AUTO DETECTED INITIATION");
								hittingOutsideRegion3Times = 0;
								firedPointsCount++;
								writeLog.addRecord("locationService.cs¦___ leaving the region ____");
								propertyChangeNotificatior.currentPointRegionDeparting = pointsList[i].Region;
								break;
							}
							else
							{
								hittingOutsideRegion3Times++;
								writeLog.addRecord("locationService.cs¦___2___ adding hittingOutsideRegion3Times= " + hittingOutsideRegion3Times + " to make sure we have beeing departed");
							}
						}
					}
				}
				// Only consecutive fixes beyond RadiusLeave count towards a departure.
				if (!outsideLeaveRadius)
				{
					hittingOutsideRegion3Times = 0;
				}

				// A departure breaks the loop at once, so one counted departure swaps back to light.
				if (firedPointsCount > 0)
				{
					writeLog.addRecord("locationService.cs¦___swap to light____");
					GPSSwap("stopHeavyGPS");
					enterFence_number = 0;
					// This marks the log for this fix as a departure.
					leftFence = 1;
				}

				// Only light mode increments this count, so the swap to heavy happens only from
				// light mode.
				if (enterFence_number == 1)
				{
					writeLog.addRecord("locationService.cs¦___ swap to heavy____");
					GPSSwap("stopLightGPS");
					enterFence = 1;
				}
			}
			catch (Exception ex)
			{

				// The exception is logged and reported to Insights rather than thrown, so
				// OnLocationChanged still goes on to SendLog for this fix.
				DependencyService.Get<IReadFiles>().addRecord("3.21 Exeption erorr: " + ex.Message);
				DependencyService.Get<IReadFiles>().addRecord("3.21 Exeption erorr: " + ex.StackTrace);
				DependencyService.Get<IReadFiles>().addRecord("3.21 Exeption erorr: " + ex.Source);
				DependencyService.Get<IReadFiles>().addRecord("3.21 Exeption erorr: " + ex.InnerException);
				var attributes = new Dictionary<string, string> {
					{"FileName", "locationService.cs" },
					{"Where", "Distance to target Check" },
					{"Issue", ex.Message },
				};

				Insights.Report(ex, attributes);

			}
		}

		/// <summary>
		/// Haversine central angle multiplied by the geocentric radius at the first point's
		/// latitude, using the 6378135 m and 6356750 m semi-axes. The result is in metres; about
		/// 111 km per degree of latitude near the equator.
		/// </summary>
		private double DistanceBetween(global::Android.Locations.Location first, jobPoint second)
		{
			//http://stackoverflow.com/questions/11663684/calculate-distance-between-two-coordinates-in-c-sharp-android

			double lat1 = first.Latitude;
			double lng1 = first.Longitude;
			double lat2 = second.Lat;
			double lng2 = second.Lng;

			var dLat = (lat2 - lat1) / 180 * System.Math.PI;
			var dLng = (lng2 - lng1) / 180 * System.Math.PI;

			var a = System.Math.Sin(dLat / 2) * System.Math.Sin(dLat / 2) +
					System.Math.Cos(lat1 / 180 * System.Math.PI) * System.Math.Cos(lat2 / 180 * System.Math.PI) * System.Math.Sin(dLng / 2) * System.Math.Sin(dLng / 2);

			// c is the central angle between the two points, in radians.
			var c = 2 * System.Math.Atan2(System.Math.Sqrt(a), System.Math.Sqrt(1 - a));

			double equatorialRadius = 6378135;
			double polarRadius = 6356750;

			// Geocentric radius at lat1: at the equator the sine terms vanish and this reduces to
			// sqrt(a^4 / a^2) = 6378135 m.
			double numerator = System.Math.Pow(equatorialRadius * equatorialRadius * System.Math.Cos(lat1 / 180 * System.Math.PI), 2) + System.Math.Pow(polarRadius * polarRadius * System.Math.Sin(lat1 / 180 * System.Math.PI), 2);
			double denominator = System.Math.Pow(equatorialRadius * System.Math.Cos(lat1 / 180 * System.Math.PI), 2) + System.Math.Pow(polarRadius * System.Math.Sin(lat1 / 180 * System.Math.PI), 2);


			return System.Math.Sqrt(numerator / denominator) * c;
		}

		/// <summary>
		/// This is async void, so nothing awaits it and the try block here is what keeps exceptions
		/// from escaping.
		/// </summary>
		public async void SendLog(global::Android.Locations.Location currentLocation)
		{
			try
			{
				trackingLogs MyTrackLog = new trackingLogs();
				List<jobDetails> jobs;

				jobs = App.Database.GetjobDetailsList();

				MyTrackLog.Lat = currentLocation.Latitude;
				MyTrackLog.Lng = currentLocation.Longitude;
				// Location.Time counts milliseconds since the Unix epoch in UTC; the result is
				// converted to device local time.
				System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
				dtDateTime = dtDateTime.AddMilliseconds(currentLocation.Time).ToLocalTime();
				if (dtDateTime.Day != DateTime.Now.Day)
				{
					int dayDifference = dtDateTime.Day - DateTime.Now.Day;
					dtDateTime.AddDays(dayDifference);
				}
				// Fourteen digits in local time, running from the year down to the seconds.
				MyTrackLog.TimeStamp = dtDateTime.ToString("yyyyMMddHHmmss");
				MyTrackLog.Accuracy = currentLocation.Accuracy;
				MyTrackLog.leftFence = leftFence;
				MyTrackLog.enterFence = enterFence;
				MyTrackLog.Speed = currentLocation.Speed;
				// dwwpid takes the first job's infoToDisplay, or an empty string when there are no
				// jobs.
				if (jobs.Count != 0)
				{
					MyTrackLog.dwwpid = jobs[0].infoToDisplay;
				}
				else
					MyTrackLog.dwwpid = "";

				MyTrackLog.badLog = 0;
				writeLog.addRecord("Sending HTTP request");
				// The flags are cleared as soon as they are copied, so each fence event appears in
				// at most one log.
				if (leftFence == 1)
					leftFence = 0;
				if (enterFence == 1)
					enterFence = 0;
				// A log is sent only once settings are loaded. A log the server did not take is
				// stored as bad; any other exception is logged.
				if (App.appSettings != null)
				{
					await new SendHttpRequest().sendTrackLog(MyTrackLog, "GPS");
				}
			}
			catch (Exception ex)
			{
				writeLog.addRecord("locationService.cs¦SendLog failed: " + ex);
				var attributes = new Dictionary<string, string> {
					{"FileName", "locationService.cs" },
					{"Where", "SendLog" },
					{"Issue", ex.Message },
				};

				Insights.Report(ex, attributes);
			}
		}

	}
}
