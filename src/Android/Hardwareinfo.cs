/*
 * Collects device, OS, app-package and push-token details and is resolved by the shared code
 * through DependencyService. initiateInfo fills the fields common to the two full variants. The
 * async variant adds telephony values only after Phone permission is granted, while the
 * synchronous one reads them directly and reports any failure to Insights. The login variant fills
 * a smaller, differently mapped set of fields.
 */
using System;
using Android.Content;
using Android.Net.Wifi;
using Android.Telephony;
using DriverNavigationApp;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(driverNavigationApp.Android.Hardwareinfo))]


namespace driverNavigationApp.Android
{
    public class Hardwareinfo : IPlatformDetails
    {

        public async System.Threading.Tasks.Task<PlatformDetails> getDeviceHardwareAsync()
        {
            var myDevice = new PlatformDetails();
            myDevice = initiateInfo(myDevice);

            // Permission is requested through App.statPermission. Any status other than Granted
            // yields empty strings, not null, for the three telephony fields.
            permissionsStatus getperm = await App.statPermission.GetPermissions(Permission.Phone);
            if (getperm.phonePerm == PermissionStatus.Granted)
            {
                TelephonyManager telephonyManager = (TelephonyManager)Forms.Context.GetSystemService(Context.TelephonyService);


                myDevice.simNumber = telephonyManager.SimSerialNumber;
                myDevice.phoneNumber = telephonyManager.Line1Number;
                myDevice.identifier = telephonyManager.DeviceId;
            }
            else
            {
                myDevice.simNumber = "";
                myDevice.phoneNumber = "";
                myDevice.identifier = "";
            }
            return myDevice;
        }

        /// <summary>
        /// Reads telephony values without a permission check. On an exception the object is
        /// returned as filled so far: empty if a package lookup failed, or with the common fields
        /// but missing telephony values if a telephony read failed.
        /// </summary>
        public PlatformDetails getDeviceHardware()
        {
            var myDevice = new PlatformDetails();
            try
            {
                TelephonyManager telephonyManager = (TelephonyManager)Forms.Context.GetSystemService(Context.TelephonyService);
                myDevice = initiateInfo(myDevice);
                myDevice.simNumber = telephonyManager.SimSerialNumber;
                myDevice.phoneNumber = telephonyManager.Line1Number;
                myDevice.identifier = telephonyManager.DeviceId;
                return myDevice;

            }
            catch (System.Exception ex)
            {
                var insights = new System.Collections.Generic.Dictionary<string, string>{
                    {"FileName","HardwareInfo.cs"},
                    {"Where", "Collecting data about device" },
                    {"Issue",ex.Message },
                };
                Xamarin.Insights.Report(ex, insights, Xamarin.Insights.Severity.Warning);
                return myDevice;
            }
        }

        /// <summary>
        /// Fills the passed object in place and returns it, with each package value coming from its
        /// own GetPackageInfo call. The token is empty when no token row exists. HardwareVersion
        /// joins manufacturer and model with an underscore, and PushProd is always set to true.
        /// </summary>
        public PlatformDetails initiateInfo(PlatformDetails myDevice)
        {
            var context = Forms.Context;
            string appVersion = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            int appBuild = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
            string packageName = context.PackageManager.GetPackageInfo(context.PackageName, 0).PackageName;
            string lastUpdate = context.PackageManager.GetPackageInfo(context.PackageName, 0).LastUpdateTime.ToString();
            string token = "";
            if (App.Database.GetAndroidToken() != null)
            {
                token = App.Database.GetAndroidToken().Token;
            }
            myDevice.Version = global::Android.OS.Build.VERSION.Release;
            myDevice.HardwareVersion = global::Android.OS.Build.Manufacturer + "_" + global::Android.OS.Build.Model;
            myDevice.DeviceToken = token;
            myDevice.appVersion = appVersion;
            myDevice.appBuild = appBuild.ToString();
            myDevice.packageName = packageName;
            // SdkInt is cast to its numeric API level.
            myDevice.osSDKVersion = (int)global::Android.OS.Build.VERSION.SdkInt;
            myDevice.PushProd = true;

            return myDevice;
        }

        /// <summary>
        /// In this login variant, HardwareVersion holds only the manufacturer and identifier holds
        /// the model name rather than a telephony id. The token and telephony fields stay unset.
        /// </summary>
        public PlatformDetails getDeviceHardwareLogin()
        {
            PlatformDetails myDevice = new PlatformDetails();

            var context = Forms.Context;
            string appVersion = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            myDevice.HardwareVersion = global::Android.OS.Build.Manufacturer;
            myDevice.Version = global::Android.OS.Build.VERSION.Release;
            myDevice.identifier = global::Android.OS.Build.Model;
            myDevice.appVersion = appVersion;
            return myDevice;
        }

        public void SetPermissions()
        {

        }

    }
}
