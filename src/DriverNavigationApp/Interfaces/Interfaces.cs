/*
 * Declares the services the shared app code asks the platform for through DependencyService: the
 * database path, device details, file logging, location, network state, dialogs, notifications,
 * sound and permissions. Only the member shapes are defined here; the implementations are
 * registered on the platform side. The shown callers in App, DecodeMessage and SendHttpRequest
 * call DependencyService.Get at each use rather than keeping the service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DriverNavigationApp.Models;
using DriverNavigationApp.Views;
using Plugin.Permissions.Abstractions;

namespace DriverNavigationApp.Interfaces
{
    public interface IReadFiles
    {
        /// <summary>
        /// Shown callers pass a single string of the form "file name¦message", for example
        /// "DecodeMessage.cs¦Jobs stored: 2, points: 5".
        /// </summary>
        void addRecord(string saveToLog);
        void Write(string saveToLog);
        void WriteLine(string saveToLog);
        void WriteLine();
        void checkSize();
        string getLogFile();
        string getLogFileText(string _filename);
        void deleteLogFileText();
        /// <summary>
        /// Returns a Task, so callers can await the upload finishing.
        /// </summary>
        Task uploadv2(string Reason);
    }

    public interface IPlatformDetails
    {
        PlatformDetails getDeviceHardware();
        Task<PlatformDetails> getDeviceHardwareAsync();
        /// <summary>
        /// App.receivePushNotificationPin reads only appVersion from this result, to fill a newly
        /// created login row.
        /// </summary>
        PlatformDetails getDeviceHardwareLogin();
    }

    public interface ILocationRequest
    {
        void getSingleCoordinate(propertyChangeNotificatior getCountry);
        void getCurrentLocation(string version);
        void stopTracking(string fromWhere);
        bool getTaskIsRunning();
        string getState();
    }

    public interface INetworkStatus
    {
        bool getNetworkConnectionStatus();
        bool getWIFIConnectionStatus();
        bool getConnectionStatus();
    }

    public interface ICustomAlertDialog
    {
        Task<bool> getMenuAlertDialog(string header, string body, string Accept);
        /// <summary>
        /// The second overload takes a Decline label as well as Accept.
        /// </summary>
        Task<bool> getMenuAlertDialog(string header, string body, string Accept, string Decline);
    }

    public interface ICustomDialog
    {
        void Show();
        void Show(string message);
        void Show(string message, double time);
        void Show(string message, string header, Action cancelCallback);
        void Show(string message, Action cancelCallback, Action finishedTimeout, string header, float progress, bool showTimer, int timeoutMS, float ProgressRingStrokeLenth, bool soundON);
        void ProcessJobRequest(string cancelMessage, Action AcceptCallback, Action finishedTimeout, string header, string body, float progress, bool showTimer, int timeoutMS, float ProgressRingStrokeLenth, bool soundOn);
        void Failier(string message);
        void Success(string message);
        void Dismiss();
        string GetKeyboard();
    }

    public interface ISaveAndLoad
    {
        string SaveFile(string filename, byte[] fileBody);
        Task<string> SaveFilePublicStorage(string filename, byte[] fileBody);
        byte[] LoadFile(string filename);
        bool fileExistCheck(string filename);
        bool partFileName_fileExistCheck(string filename);
        string partFileName_filePath(string filename);
        bool VideoFileExistCheck(string filename);
        bool fileTimeStampChanged(string filename, string timeStamp);
        DateTime fileTimeStamp(string filename);
        void fileToDeleteCheck();
        string filePath(string filename);
    }

    public interface IGetSQLitePath
    {
        /// <summary>
        /// App.Database passes "DriverNavigationApp.db3" and opens the returned path as a
        /// DriverDatabase once per process, under its lock.
        /// </summary>
        string GetSQLitePath(string dbFileName);
    }

    public interface ILocalNotification
    {
        void jobReceivedNotification(string fromWhere, string AlertBody, double SendNotificationSeconds);
        void sendLocalNotification(string fromWhere, string AlertBody, double SendNotificationSeconds);
        void driverReminderNotification(string title, string alertBody, double SendNotificationSeconds, string type);
        void cancelDriverReminderNotification(string key);
        void cleanNotificationList();
        void cleanLastNotification(string key);
        /// <summary>
        /// Takes notificationBody items from Models, each with a title, alert body, delay in
        /// seconds and type.
        /// </summary>
        void AddListOfNotifications(List<notificationBody> notificationList);
        void addNotificationToAlarm(notificationBody notification);
        bool chekIfKeyExist(string key);
    }

    public interface IPlayAudio
    {
        void PlaySound(string fileName);
    }

    public interface IPermissions
    {
        /// <summary>
        /// Returns a permissionsStatus, whose four fields start as Unknown, so any permission an
        /// implementation does not fill in reads as Unknown.
        /// </summary>
        Task<permissionsStatus> GetPermissions(Permission permissionRequest);
    }
}
