/*
 * Returns the full path of the SQLite database file inside the app's Personal folder. It never
 * creates the file; it only writes to the console whether the file is already there.
 */
using System;
using DriverNavigationApp.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(driverNavigationApp.Droid.GetSQLitePath))]

namespace driverNavigationApp.Droid
{
    public class GetSQLitePath: IGetSQLitePath
    {
        /// <summary>
        /// This is an explicit interface implementation, so it can only be called through an
        /// IGetSQLitePath reference.
        /// </summary>
        string IGetSQLitePath.GetSQLitePath(string dbFileName)
        {
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            var path = System.IO.Path.Combine(documentsPath,dbFileName);

            if (!System.IO.File.Exists(path))
            {
                Console.WriteLine("No DB file to load - creating DB");
            }

            if (System.IO.File.Exists(path))
            {
                Console.WriteLine("DB exists GetConnectionCountry");
            }
            return path;
        }
    }
}
