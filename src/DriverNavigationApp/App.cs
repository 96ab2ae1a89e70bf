using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DriverNavigationApp.Data;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using DriverNavigationApp.Views;
using Xamarin.Forms;

namespace DriverNavigationApp
{
    /// <summary>
    /// The Forms application and the state that the platform head reads and writes.
    /// </summary>
    public class App : Application
    {
        /// <summary>"Active", "Background" or "Destroyed", set by MainActivity.</summary>
        public static string status = "";
        public static string PushToken = "";
        public static int screenHeigh;
        public static int screenWidth;
        public static PlatformDetails platformDetails;
        /// <summary>The login details in use, loaded from the database.</summary>
        public static LoginDetails appSettings;
        /// <summary>"" until the job screen appears, then "Job screen".</summary>
        public static string ActivePage = "";
        public static bool continueProgressNotification;
        /// <summary>Length of the job offer countdown in ms.</summary>
        public static int SecondsToShow = 30000;
        public static int counterProgress;
        public static double Lat;
        public static double Lng;
        public static string jobID = "";
        public static bool onSitelAutoDetect;
        public static bool POBAutodetected;

        static HttpClient client = new HttpClient();
        static object databaseLock = new object();
        static DriverDatabase database;

        /// <summary>Opened on first use, at the path the platform gives.</summary>
        public static DriverDatabase Database
        {
            get
            {
                lock (databaseLock)
                {
                    if (database == null)
                    {
                        database = new DriverDatabase(DependencyService.Get<IGetSQLitePath>().GetSQLitePath("DriverNavigationApp.db3"));
                    }
                    return database;
                }
            }
        }

        public static IPermissions statPermission
        {
            get { return DependencyService.Get<IPermissions>(); }
        }

        /// <summary>The dispatch server's base URL, from the setting DRIVER_SERVER_URL.</summary>
        public static string driverServer
        {
            get { return Environment.GetEnvironmentVariable("DRIVER_SERVER_URL") ?? "http://127.0.0.1:5080/"; }
        }

        /// <summary>The Directions base URL, from the setting DIRECTIONS_URL; "json?..." follows it.</summary>
        public static string googleDirections
        {
            get { return Environment.GetEnvironmentVariable("DIRECTIONS_URL") ?? "https://maps.googleapis.com/maps/api/directions/"; }
        }

        /// <summary>The log upload URL up to the unique code.</summary>
        public static string UploadLogFile
        {
            get { return driverServer + "api/uploadLog?code="; }
        }

        public App()
        {
            appSettings = Database.GetLogin();
            androidToken token = Database.GetAndroidToken();
            if (token != null)
            {
                PushToken = token.Token;
            }
            MainPage = new NavigationPage(new jobScreen());
        }

        public static async Task<string> getHTTPResponse(string url)
        {
            return await client.GetStringAsync(url);
        }

        /// <summary>
        /// Stores the pin pushed by the server in the single login row (Id 0), creating that row
        /// as logged in with the installed app version when there is none.
        /// </summary>
        public static void receivePushNotificationPin(string pin)
        {
            DependencyService.Get<IReadFiles>().addRecord("App.cs¦Pin received by push");
            LoginDetails login = Database.GetLoginDetails().FirstOrDefault(l => l.Id == 0);
            if (login == null)
            {
                login = new LoginDetails { Id = 0, login = true, appVersion = DependencyService.Get<IPlatformDetails>().getDeviceHardwareLogin().appVersion };
            }
            login.DataPin = pin;
            Database.SaveLoginDetails(login);
            appSettings = login;
        }
    }
}
