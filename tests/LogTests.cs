/*
 * Checks the IReadFiles log service against the numbered files log1 to log3 in the app's files
 * folder. It covers daily rotation, trimming by word count, clearing, and upload to the uploadLog
 * endpoint. Each test launches the app first so DependencyService can resolve the service.
 * File.SetLastWriteTime backdates files to simulate passing days.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace DriverNavigationApp.Tests
{
    public class LogTests
    {
        static string LogFile(int n) => Path.Combine(AppHost.Files, "log" + n + ".txt");

        [Fact]
        public void Records_rotate_daily_over_three_files_also_across_a_year_end()
        {
            AppHost.Launch();
            var log = DependencyService.Get<IReadFiles>();
            log.addRecord("day one");
            // A write time one day back makes the next record rotate: log1's text moves to log2
            // and log1 starts afresh with only the new record.
            File.SetLastWriteTime(LogFile(1), DateTime.Now.AddDays(-1));
            log.addRecord("day two");
            Assert.Contains("day one", File.ReadAllText(LogFile(2)));
            Assert.DoesNotContain("day one", log.getLogFile());

            // One year back falls on the same day of the year, yet it must still rotate, pushing
            // day one into log3 and day two into log2.
            File.SetLastWriteTime(LogFile(1), DateTime.Now.AddYears(-1));
            log.WriteLine("a year later");
            Assert.Contains("day one", File.ReadAllText(LogFile(3)));
            Assert.Contains("day two", File.ReadAllText(LogFile(2)));
            Assert.Equal("a year later", log.getLogFile());

            log.Write(" raw");
            log.WriteLine();
            // A bare WriteLine is expected to end the line and append the DatabaseTable.cs marker
            // after it.
            Assert.Equal("a year later raw\r\n ¦DatabaseTable.cs¦", log.getLogFile());
            log.deleteLogFileText();
            Assert.Equal("_____________Log cleared___________", log.getLogFile());
            File.Delete(LogFile(3));
            // A missing file reads back as a placeholder instead of throwing.
            Assert.Equal(" ____new Log___", log.getLogFileText(LogFile(3)));
        }

        [Fact]
        public void checkSize_keeps_the_last_50000_words_each_time()
        {
            AppHost.Launch();
            var log = DependencyService.Get<IReadFiles>();
            log.deleteLogFileText();
            // 50010 words exceed the limit by 10, so trimming drops a0 to a9 and the kept text
            // starts at a10.
            log.Write(string.Join(" ", Enumerable.Range(0, 50010).Select(i => "a" + i)));
            log.checkSize();
            var words = log.getLogFile().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(50000, words.Length);
            Assert.Equal("a10", words[0]);

            // Trimming again still keeps 50000 words and drops from the front, so b9 stays last.
            log.Write(string.Join(" ", Enumerable.Range(0, 10).Select(i => "b" + i)));
            log.checkSize();
            words = log.getLogFile().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(50000, words.Length);
            Assert.Equal("b9", words.Last());
        }

        [Fact]
        public async Task uploadv2_posts_both_logs_with_details_and_clears_them_only_on_OK()
        {
            AppHost.Launch(db => db.Insert(new LoginDetails { Id = 0, UniqueCode = "D7", DataPin = "1234", appVersion = "1.0", login = true }));
            var log = DependencyService.Get<IReadFiles>();
            File.WriteAllText(LogFile(2), "yesterday's entry");
            log.addRecord("today's entry");

            // With dispatch failing, the log stays intact and an error notification is raised; it
            // shows up only once the clock is advanced.
            AppHost.Server.FailDispatch = HttpStatusCode.OK;
            await log.uploadv2("manual");
            Assert.Contains("today's entry", log.getLogFile());
            Host.AdvanceClock(0);
            Assert.Equal("Sending logs error", Phone.Notifications[0].Title);

            AppHost.Server.FailDispatch = null;
            await log.uploadv2("manual");
            var upload = AppHost.Server.RequestsTo("uploadLog").Last();
            Assert.Equal("?code=D7&pin=1234&rsn=manual", upload.Query);
            // The body holds yesterday's file before today's, then device memory and database rows
            // written as ¦name=value fields.
            Assert.StartsWith("yesterday's entry", upload.Body);
            Assert.Contains("today's entry", upload.Body);
            Assert.Contains("Total memory: 2048Mb", upload.Body);
            Assert.Contains("¦DatabaseTable.cs¦Id=0¦UniqueCode=D7¦DataPin=1234", upload.Body);
            // Only a successful upload empties both files, and the fresh current log records the
            // upload URL.
            Assert.Equal("", File.ReadAllText(LogFile(2)));
            Assert.DoesNotContain("today's entry", log.getLogFile());
            Assert.Contains("Upload URL: ", log.getLogFile());
            Host.AdvanceClock(0);
            Assert.Equal("Log file successfully uploaded.", Phone.Notifications[0].Text);
        }
    }
}
