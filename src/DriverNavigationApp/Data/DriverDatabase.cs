/*
 * Wraps one SQLite connection that holds the push token, login rows, jobs, job points and tracking
 * logs. The constructor opens the file and creates any of the five tables that do not yet exist.
 * Every read and write then runs inside a lock on the static locker, so calls from different
 * threads run one at a time. List reads come back ordered by primary key, and ReplaceJobs swaps
 * all jobs and points in one transaction.
 */
using System.Collections.Generic;
using System.Linq;
using DriverNavigationApp.Models;
using SQLite;

namespace DriverNavigationApp.Data
{
    /// <summary>
    /// The app's SQLite store. Each call takes the same lock, as the location service, the push
    /// receiver and the screens use it from different threads.
    /// </summary>
    public class DriverDatabase
    {
        /// <summary>
        /// Static, so even separate DriverDatabase instances run their calls one at a time;
        /// App.Database creates only one.
        /// </summary>
        static object locker = new object();
        SQLiteConnection database;

        public DriverDatabase(string path)
        {
            database = new SQLiteConnection(path);
            database.CreateTable<androidToken>();
            database.CreateTable<LoginDetails>();
            database.CreateTable<jobDetails>();
            database.CreateTable<jobPoint>();
            database.CreateTable<trackingLogs>();
        }

        /// <summary>The stored push token row, or null.</summary>
        public androidToken GetAndroidToken()
        {
            lock (locker)
            {
                // No ordering is applied, so if there are several rows, which one comes back is
                // not fixed here.
                return database.Table<androidToken>().FirstOrDefault();
            }
        }

        public androidToken GetAndroidToken(int id)
        {
            lock (locker)
            {
                // Find returns null when no row has that id.
                return database.Find<androidToken>(id);
            }
        }

        public void SaveAndroidToken(androidToken item)
        {
            lock (locker)
            {
                // Keyed on id: saving a token with an existing id overwrites that row, and a new
                // id adds one.
                database.InsertOrReplace(item);
            }
        }

        public List<LoginDetails> GetLoginDetails()
        {
            lock (locker)
            {
                return database.Table<LoginDetails>().OrderBy(l => l.Id).ToList();
            }
        }

        /// <summary>The login row in use, or null when there is none.</summary>
        public LoginDetails GetLogin()
        {
            lock (locker)
            {
                // The lowest Id wins: with rows 0 and 3, row 0 is the login in use, the same row
                // receivePushNotificationPin writes.
                return database.Table<LoginDetails>().OrderBy(l => l.Id).FirstOrDefault();
            }
        }

        public void SaveLoginDetails(LoginDetails item)
        {
            // A null item is ignored without an error.
            if (item == null)
            {
                return;
            }
            lock (locker)
            {
                database.InsertOrReplace(item);
            }
        }

        public List<jobDetails> GetjobDetailsList()
        {
            lock (locker)
            {
                return database.Table<jobDetails>().OrderBy(j => j.ID).ToList();
            }
        }

        /// <summary>
        /// Returns the same rows, in the same order, as GetjobDetailsList, as does
        /// GetJobDescriptionList below.
        /// </summary>
        public List<jobDetails> GetJobsList()
        {
            return GetjobDetailsList();
        }

        public List<jobDetails> GetJobDescriptionList()
        {
            return GetjobDetailsList();
        }

        public void SavejobDetails(jobDetails item)
        {
            lock (locker)
            {
                // Update matches on ID. A job whose ID is not in the table changes no row and is
                // not inserted.
                database.Update(item);
            }
        }

        public List<jobPoint> GetJobPointsList()
        {
            lock (locker)
            {
                return database.Table<jobPoint>().OrderBy(p => p.ID).ToList();
            }
        }

        /// <summary>Replaces every stored job and point in one transaction.</summary>
        public void ReplaceJobs(List<jobDetails> jobs, List<jobPoint> points)
        {
            lock (locker)
            {
                // Points are deleted before jobs. If any step throws, the transaction rolls back
                // and the previous jobs and points stay. Empty lists leave both tables empty.
                database.RunInTransaction(() =>
                {
                    database.DeleteAll<jobPoint>();
                    database.DeleteAll<jobDetails>();
                    database.InsertAll(jobs);
                    database.InsertAll(points);
                });
            }
        }

        public List<trackingLogs> GetTracklingLogs()
        {
            lock (locker)
            {
                return database.Table<trackingLogs>().OrderBy(t => t.ID).ToList();
            }
        }

        public void SaveTrackingLog(trackingLogs item)
        {
            lock (locker)
            {
                // Insert, not InsertOrReplace: each call adds a new row, and no method here
                // updates or removes tracking logs.
                database.Insert(item);
            }
        }
    }
}
