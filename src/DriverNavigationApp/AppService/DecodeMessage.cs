/*
 * Turns the dispatch server's structured job message into stored jobs and points.
 * decodeMessageStructured maps the private JSON shapes to jobDetails and jobPoint lists, then,
 * holding jobProcessLock, replaces the stored rows and clears App's two auto-detection flags
 * together. It then logs the counts and sets propertyChangeNotificatior.ScreenUpdate. Any
 * exception from parsing or storing is logged and reported to Insights as a warning rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using DriverNavigationApp.Views;
using Newtonsoft.Json;
using Xamarin;
using Xamarin.Forms;

namespace DriverNavigationApp.AppService
{
    public class DecodeMessage
    {
        /// <summary>Held while jobs are replaced or a job countdown runs.</summary>
        public static object jobProcessLock = new object();

        /// <summary>
        /// Only jobs is read: if the JSON has no "jobs" key, or is the literal null, the Count
        /// access in the loop throws and the catch logs it, so nothing is replaced.
        /// </summary>
        class structuredMessage
        {
            public List<structuredJob> jobs { get; set; }
        }

        class structuredJob
        {
            public string infoToDisplay { get; set; }
            public string infoJobTime { get; set; }
            /// <summary>
            /// May be null when a job sends no points; the loop treats that as an empty list, so
            /// the job is stored with no points.
            /// </summary>
            public List<jobPoint> points { get; set; }
        }

        /// <summary>
        /// The server's structured message, {"jobs":[{"infoToDisplay","infoJobTime","points":[{"Lat",
        /// "Lng","Radius","RadiusLeave"}]}]}, replaces the stored jobs and their points; each point's
        /// Region is the 1-based number of its job. The auto-detection flags are cleared for the new
        /// jobs, and the job screen then reloads.
        /// </summary>
        public void decodeMessageStructured(string json)
        {
            try
            {
                structuredMessage message = JsonConvert.DeserializeObject<structuredMessage>(json);
                List<jobDetails> jobs = new List<jobDetails>();
                List<jobPoint> points = new List<jobPoint>();
                for (int i = 0; i < message.jobs.Count; i++)
                {
                    jobs.Add(new jobDetails { infoToDisplay = message.jobs[i].infoToDisplay, infoJobTime = message.jobs[i].infoJobTime });
                    foreach (jobPoint point in message.jobs[i].points ?? new List<jobPoint>())
                    {
                        // Points take their job's position in the message, not a stored ID: every
                        // point of the third job (i = 2) gets Region 3.
                        point.Region = i + 1;
                        points.Add(point);
                    }
                }
                // The flags are cleared under the same lock as the replacement, so code holding
                // jobProcessLock never sees the new jobs with the old flags.
                lock (jobProcessLock)
                {
                    App.Database.ReplaceJobs(jobs, points);
                    App.onSitelAutoDetect = false;
                    App.POBAutodetected = false;
                }
                DependencyService.Get<IReadFiles>().addRecord("DecodeMessage.cs¦Jobs stored: " + jobs.Count + ", points: " + points.Count);
                // Set only after the rows are committed and the lock is released, so a reload
                // reads the new jobs.
                propertyChangeNotificatior.ScreenUpdate = 1;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IReadFiles>().addRecord("DecodeMessage.cs¦decodeMessageStructured failed: " + ex.Message);
                var attributes = new Dictionary<string, string>
                {
                    { "FileName", "DecodeMessage.cs" },
                    { "Where", "decodeMessageStructured" },
                    { "Issue", ex.Message }
                };
                // The exception ends here. If parsing failed nothing was stored, and if
                // ReplaceJobs threw, its transaction leaves the earlier jobs in place.
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }
    }
}
