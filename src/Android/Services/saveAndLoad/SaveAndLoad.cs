/*
 * File helpers, registered with DependencyService as ISaveAndLoad, that mostly work in the app's
 * Personal folder. Each helper takes a bare file name and combines it with that folder's path. The
 * partial-name helpers match any file whose name ends with the given text by putting a "*"
 * wildcard in front of it. SaveFilePublicStorage writes to the public download folder instead. On
 * API 23 and later it first waits on App.statPermission for storage permission and returns an
 * empty string if that is refused.
 */
using System;
using System.IO;
using DriverNavigationApp.Interfaces;
using Xamarin.Forms;
[assembly: Xamarin.Forms.Dependency(typeof(driverNavigationApp.Android.Services.saveAndLoad.SaveAndLoad))]

namespace driverNavigationApp.Android.Services.saveAndLoad
{
    public class SaveAndLoad : ISaveAndLoad
    {
        public SaveAndLoad()
        {
        }

        public string SaveFile(string filename, byte[] fileBody)
        {
            string filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M)
            {
                DriverNavigationApp.Models.permissionsStatus myPermissions = new DriverNavigationApp.Models.permissionsStatus();

                // The task isn't awaited, so the write below happens whatever the location
                // permission outcome.
                var task = System.Threading.Tasks.Task.Run(async () =>
                {
                    DependencyService.Get<IReadFiles>().addRecord("SaveAndLoad.cs¦SaveFile");

                    // Check if you have the permission
                    myPermissions = await DriverNavigationApp.App.statPermission.GetPermissions(Plugin.Permissions.Abstractions.Permission.Location);
                });
            }
            // WriteAllBytes creates the file or overwrites an existing one.
            File.WriteAllBytes(filePath, fileBody);
            return filePath;
        }

        public async System.Threading.Tasks.Task<string> SaveFilePublicStorage(string filename, byte[] fileBody)
        {
            string directory = global::Android.OS.Environment.ExternalStorageDirectory + "/download/";
            string filePath = System.IO.Path.Combine(directory, filename);

            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M)
            {
                DriverNavigationApp.Models.permissionsStatus myPermissions = new DriverNavigationApp.Models.permissionsStatus();

                DependencyService.Get<IReadFiles>().addRecord("SaveAndLoad.cs¦SaveFile");

                // Check if you have the permission
                myPermissions = await DriverNavigationApp.App.statPermission.GetPermissions(Plugin.Permissions.Abstractions.Permission.Storage);

                if (myPermissions.storagePerm == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    File.WriteAllBytes(filePath, fileBody);
                }
                else
                {
                    // An empty string tells the caller that nothing was written.
                    return "";
                }
            } else
            {
                File.WriteAllBytes(filePath, fileBody);
            }
            return filePath;
        }

        public byte[] LoadFile(string filename)
        {
            return File.ReadAllBytes(System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename));
        }

        public bool fileExistCheck(string filename)
        {
            return File.Exists(System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename));
        }

        public bool partFileName_fileExistCheck(string filename)
        {
            string directory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // "report.pdf" becomes "*report.pdf", which matches both "report.pdf" and
            // "123report.pdf".
            filename = "*" + filename;
            if (Directory.GetFiles(directory, filename).Length > 0)
            {
                return true;
            }
            return false;

        }

        public string partFileName_filePath(string filename)
        {
            string directory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            filename = "*" + filename;
            // Returns the first match. With no match the indexer throws, so check first with
            // partFileName_fileExistCheck.
            return Directory.GetFiles(directory, filename)[0];
        }

        public bool VideoFileExistCheck(string filename)
        {
            string directory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Dropping the first 15 characters leaves the tail shared by versions of a file:
            // "abcdefghijklmno_v.mp4" gives "_v.mp4". A name shorter than 15 characters throws.
            string partFilename = filename.Remove(0, 15);
            string filePath = System.IO.Path.Combine(directory, filename);
            var files = Directory.GetFiles(directory, "*" + partFilename);

            // Existence is read before the loop. Every other file ending in the same tail is then
            // deleted, while the exact file is kept.
            var fileExists = File.Exists(filePath);
            if (files.Length > 0)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    if (!files[i].Equals(filePath))
                    {
                        File.Delete(files[i]);
                    }
                }
            }
            return fileExists;
        }

        public bool fileTimeStampChanged(string filename, string timeStamp)
        {
            // The times are compared as 14-digit local strings, so two writes within the same
            // second count as unchanged.
            string date = File.GetLastWriteTime(System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename)).ToString("yyyyMMddHHmmss");
            if (timeStamp.Equals(date))
            {
                return false;
            }
            return true;
        }

        public System.DateTime fileTimeStamp(string filename)
        {
            return File.GetLastWriteTime(System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename));
        }

        public void fileToDeleteCheck()
        {
            string directory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var files = Directory.GetFiles(directory);

            foreach (string file in files)
            {
                DateTime date = File.GetLastAccessTime(file);
                // TimeSpan(10, 0, 0, 0) is ten days, so files not accessed for longer are deleted.
                // Only top-level files are checked, not subfolders.
                if (DateTime.Now.Subtract(date) > new TimeSpan(10, 0, 0, 0))
                {
                    File.Delete(file);
                }
            }
        }

        public string filePath(string filename)
        {
            // Only the path is built, and the file may not exist.
            return System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
        }
    }
}
