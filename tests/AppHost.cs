using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using DriverNavigationApp.Models;
using SQLite;
using StandIn;
using StandIn.Server;
using Xunit;
using Xamarin.Forms.Platform.Android;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DriverNavigationApp.Tests
{
    /// <summary>Launches the app on the stand-in device, with one stand-in server for the whole run.</summary>
    public static class AppHost
    {
        public static readonly StandInServer Server = new StandInServer();
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "driver-navigation-tests-" + Environment.ProcessId);

        static AppHost()
        {
            Environment.SetEnvironmentVariable("DRIVER_SERVER_URL", Server.BaseUrl);
            Environment.SetEnvironmentVariable("DIRECTIONS_URL", Server.DirectionsUrl);
        }

        public static string Files => Path.Combine(Root, "Documents");
        public static string DatabasePath => Path.Combine(Files, "DriverNavigationApp.db3");

        /// <summary>A fresh install: no stored rows, no logs, no requests; then the app's launch.</summary>
        public static FormsApplicationActivity Launch(Action<SQLiteConnection> seed = null)
        {
            Host.Kill();
            Directory.CreateDirectory(Files);
            // Every file except the databases is deleted, including log1.txt, which Log reads. The
            // database file is kept and emptied table by table below.
            foreach (var file in Directory.GetFiles(Files))
                if (!file.EndsWith(".db3")) File.Delete(file);
            using (var db = new SQLiteConnection(DatabasePath))
            {
                // CreateTable comes first so that DeleteAll finds each table even on the first
                // run, when the file is new.
                db.CreateTable<androidToken>(); db.CreateTable<LoginDetails>(); db.CreateTable<jobDetails>(); db.CreateTable<jobPoint>(); db.CreateTable<trackingLogs>();
                db.DeleteAll<androidToken>(); db.DeleteAll<LoginDetails>(); db.DeleteAll<jobDetails>(); db.DeleteAll<jobPoint>(); db.DeleteAll<trackingLogs>();
                seed?.Invoke(db);
            }
            // Serve adds requests from listener threads, so the list is cleared under the same
            // lock.
            lock (Server.Requests) Server.Requests.Clear();
            Server.FailDispatch = null;
            App.status = ""; App.ActivePage = ""; App.appSettings = null; App.PushToken = "";
            App.onSitelAutoDetect = false; App.POBAutodetected = false; App.SecondsToShow = 30000;
            // A new process: the map renderers of earlier runs no longer listen.
            typeof(driverNavigationApp.Android.Services.mapChangeNotificatior).GetField("regionProprtyChanged", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, (PropertyChangedEventHandler)delegate { });
            typeof(driverNavigationApp.Android.Services.mapChangeNotificatior).GetField("_routeLine", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            driverNavigationApp.Android.Services.MapRendererDroid.allWay = null;
            return (FormsApplicationActivity)Host.Launch(typeof(driverNavigationApp.Android.MainActivity).Assembly, Root);
        }

        /// <summary>The app started again on the same device, as after the process ended, with rows stored meanwhile.</summary>
        public static FormsApplicationActivity Restart(params object[] rows)
        {
            // The process ends first, so the rows are written while the app is not running and are
            // read when it starts again.
            Host.Kill();
            Seed(rows);
            return (FormsApplicationActivity)Host.Start();
        }

        public static void Seed(params object[] rows)
        {
            using (var db = new SQLiteConnection(DatabasePath))
                foreach (var row in rows) db.InsertOrReplace(row);
        }

        public static int Requests(string path) => Server.RequestsTo(path).Count;

        /// <summary>Waits for work the app left running on other threads.</summary>
        public static bool WaitFor(Func<bool> condition, int ms = 5000)
        {
            var until = DateTime.Now.AddMilliseconds(ms);
            // The condition runs at least once, even with ms of 0, and is then polled every 20 ms.
            // A result of false means its last check before the deadline failed.
            while (!condition())
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public static string Log => File.ReadAllText(Path.Combine(Files, "log1.txt"));
    }
}
