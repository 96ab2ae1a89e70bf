/*
 * Holds the data shapes the app shares. SQLite rows (androidToken, LoginDetails, jobDetails,
 * jobPoint and trackingLogs) are stored by DriverDatabase. JSON bodies are posted by
 * SendHttpRequest or parsed by DecodeMessage, and googleDataModel covers the part of a Directions
 * reply the app reads. None of these properties carry name attributes, so each property name is
 * used as the column or JSON key, and renaming one changes what is stored, sent or read.
 */
using System.Collections.Generic;
using Plugin.Permissions.Abstractions;
using SQLite;

namespace DriverNavigationApp.Models
{
    public class PlatformDetails
    {
        public string Version { get; set; }
        public string HardwareVersion { get; set; }
        public string DeviceToken { get; set; }
        public string appVersion { get; set; }
        public string appBuild { get; set; }
        public string packageName { get; set; }
        public int osSDKVersion { get; set; }
        public bool PushProd { get; set; }
        public string simNumber { get; set; }
        public string phoneNumber { get; set; }
        public string identifier { get; set; }
    }

    public class permissionsStatus
    {
        /// <summary>
        /// Each status starts as Unknown, so one that is never set reads as Unknown.
        /// </summary>
        public PermissionStatus locationPerm { get; set; } = PermissionStatus.Unknown;
        public PermissionStatus phonePerm { get; set; } = PermissionStatus.Unknown;
        public PermissionStatus contactsPerm { get; set; } = PermissionStatus.Unknown;
        public PermissionStatus storagePerm { get; set; } = PermissionStatus.Unknown;
    }

    public class androidToken
    {
        /// <summary>
        /// Not AutoIncrement, so the caller chooses the id, and SaveAndroidToken with the same id
        /// replaces the row.
        /// </summary>
        [PrimaryKey]
        public int id { get; set; }
        public string Token { get; set; }
    }

    public class LoginDetails
    {
        /// <summary>
        /// Chosen by the caller as well: receivePushNotificationPin uses 0, and GetLogin returns
        /// the row with the lowest Id.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string UniqueCode { get; set; }
        public string DataPin { get; set; }
        public string appVersion { get; set; }
        public string phoneNum { get; set; }
        public bool login { get; set; }
    }

    public class jobDetails
    {
        /// <summary>
        /// Assigned on insert. ReplaceJobs inserts fresh rows, so a job's ID need not equal the
        /// Region its points carry; Region is the job's position in the message.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string infoToDisplay { get; set; }
        /// <summary>The job's time today as "HH:mm".</summary>
        public string infoJobTime { get; set; }
        public bool wasHit { get; set; }
        public bool onSite { get; set; }
    }

    public class jobPoint
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        /// <summary>The 1-based number of the job this point belongs to.</summary>
        public int Region { get; set; }
        /// <summary>Arrival radius in metres.</summary>
        public double Radius { get; set; }
        /// <summary>Departure radius in metres.</summary>
        public double RadiusLeave { get; set; }
    }

    public class trackingLogs
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public string TimeStamp { get; set; }
        public double Accuracy { get; set; }
        public double Speed { get; set; }
        public double enterFence { get; set; }
        public double leftFence { get; set; }
        public string dwwpid { get; set; }
        /// <summary>
        /// sendTrackLog sets this from its source argument before posting.
        /// </summary>
        public string source { get; set; }
        /// <summary>
        /// 0 by default; sendTrackLog sets 1 on a log it stores because the server did not take it.
        /// </summary>
        public int badLog { get; set; }
    }

    public class notificationBody
    {
        public string title { get; set; }
        public string alertBody { get; set; }
        public double SendNotificationSeconds { get; set; }
        public string type { get; set; }
    }

    public class Message
    {
        /// <summary>
        /// getMessageDetails leaves this unset; the caller fills it, and
        /// SendHttpRequest.sendMessage writes it into its log line.
        /// </summary>
        public string data { get; set; }
        public string UniqueCode { get; set; }
        public string DataPin { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// getMessageDetails sets this to "driver".
        /// </summary>
        public string sender { get; set; }
    }

    /// <summary>The parts of a Directions reply that the app reads.</summary>
    public class googleDataModel
    {
        public string status { get; set; }
        public List<Route> routes { get; set; }
    }

    public class Route
    {
        public List<Leg> legs { get; set; }
        /// <summary>
        /// The underscore matches the reply's JSON key.
        /// </summary>
        public OverviewPolyline overview_polyline { get; set; }
    }

    public class Leg
    {
        public GeoPoint start_location { get; set; }
        public GeoPoint end_location { get; set; }
        public List<Step> steps { get; set; }
    }

    public class Step
    {
        public GeoPoint start_location { get; set; }
        public GeoPoint end_location { get; set; }
    }

    public class GeoPoint
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class OverviewPolyline
    {
        /// <summary>
        /// Kept as the encoded polyline string from the reply; nothing here decodes it.
        /// </summary>
        public string points { get; set; }
    }
}
