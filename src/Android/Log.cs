/*
 * File-based logging for the app, registered with DependencyService as the IReadFiles
 * implementation. Records go to log1 in the personal folder. When a write finds log1 last written
 * on an earlier date, dataMove rotates log2 into log3 and log1 into log2, so up to three days of
 * logs are kept. All writes share one static lock. uploadv2 appends device, memory and database
 * dumps to log1, posts log2 followed by log1 to the server, and trims what was sent only after the
 * server confirms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Util;
using driverNavigationApp.Android.Services;
using DriverNavigationApp;
using DriverNavigationApp.AppService;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(driverNavigationApp.Android.Log))]

namespace driverNavigationApp.Android
{
    public class Log : IReadFiles
    {

        // Get the folder where the records are to be stored

        private static string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        /// <summary>
        /// log1 receives all new records; log2 and log3 hold older content moved by dataMove.
        /// </summary>
        private static string file1 = Path.Combine(documentsPath, "log1.txt");
        private static string file2 = Path.Combine(documentsPath, "log2.txt");
        private static string file3 = Path.Combine(documentsPath, "log3.txt");

        /// <summary>
        /// Static, so it is shared by all instances. addRecord, Write, both WriteLine overloads and
        /// the post-upload trim take it around file access.
        /// </summary>
        static object locker = new object();

        string update;

        public string reply;


        /// <summary>
        /// Rotates by whole-file copy: log3 is emptied and receives log2, then log2 is emptied and
        /// receives log1, then log1 is emptied. The order matters, because copying log1 first would
        /// overwrite log2 before it reached log3. A missing source is first created with a
        /// placeholder line by getLogFileText, and that line is what gets copied.
        /// </summary>
        public void dataMove()
        {
            // copy file2.txt to file3.txt
            deleteLogFile(file3);
            var result = getLogFileText(file2);
            copyRecord(file3, result);

            // Clear file2
            deleteLogFile(file2);
            // copy file1.txt to file2.txt
            result = getLogFileText(file1);
            copyRecord(file2, result);

            // clear file1
            deleteLogFile(file1);
        }

        /// <summary>
        /// Appends rather than overwrites, which is why dataMove empties the target first.
        /// </summary>
        public void copyRecord(string fileName, string log)
        {
            System.IO.File.AppendAllText(fileName, log);
            System.Console.WriteLine("Log copied to " + fileName);
        }

        /// <summary>
        /// Each record becomes a new line made of CRLF, a local timestamp in yyyy-MM-dd HH:mm:ss
        /// format plus a space, and then the text. Failures are reported to Insights and the
        /// console and never thrown, so callers can log from their own catch blocks.
        /// </summary>
        public void addRecord(String saveToLog)
        {
            try
            {
                lock (locker)
                {
                    DateTime dayToday = DateTime.Now.Date;
                    // GetLastWriteTime returns a very early fixed date for a missing file, so a
                    // missing log1 also triggers rotation. Only dates are compared, and the append
                    // below sets the write time to today, so rotation happens at most once per
                    // calendar day.
                    DateTime dayofLastLog = System.IO.File.GetLastWriteTime(file1).Date;
                    if (dayToday > dayofLastLog)
                    {
                        dataMove();
                    }
                    // The log-start banner is written only if log1 still does not exist at this
                    // point.
                    if (System.IO.File.Exists(file1))
                    {
                        System.IO.File.AppendAllText(file1, "\r\n" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + saveToLog);
                        System.Console.WriteLine(saveToLog);

                    }
                    else
                    {
                        System.IO.File.AppendAllText(file1, "_________________log start______________");
                        System.IO.File.AppendAllText(file1, "\r\n" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + saveToLog);
                        System.Console.WriteLine(saveToLog);
                    }
                }
            }
            catch (Exception ex)
            {
                var insights = new System.Collections.Generic.Dictionary<string, string>{
                    {    "FileName","WriteLog.cs" },
                    {    "Where", "addRecord" },
                    {    "Issue",ex.Message },
                    {    "Source",ex.Source }
            };
                Xamarin.Insights.Report(ex, insights, Xamarin.Insights.Severity.Warning);
                System.Console.WriteLine("Write Log Ex: " + ex);
            }
        }


        /// <summary>
        /// Appends raw text with no newline or timestamp and without the daily rotation check. The
        /// catch is outside the lock, so its addRecord calls take the lock afresh.
        /// </summary>
        public void Write(String saveToLog)
        {
            try
            {
                lock (locker)
                {
                    System.IO.File.AppendAllText(file1, saveToLog);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Write Log Ex: " + ex);
                addRecord("LogWrite.cs" + "¦" + "Write Log Ex: " + ex.Message);
                addRecord("LogWrite.cs" + "¦" + "Write Log Ex: " + ex.StackTrace);
                addRecord("LogWrite.cs" + "¦" + "Write Log Ex: " + ex.Source);
                addRecord("LogWrite.cs" + "¦" + "Write Log Ex: " + ex.InnerException);
                var insights = new System.Collections.Generic.Dictionary<string, string>{
                    {    "FileName","LogWrite.cs" },
                    {    "Where", "Write" },
                    {    "Issue",ex.Message }
                };
                Xamarin.Insights.Report(ex, insights, Xamarin.Insights.Severity.Warning);
            }

        }

        /// <summary>
        /// Same as Write, but runs the daily rotation check first.
        /// </summary>
        public void WriteLine(String saveToLog)
        {
            try
            {
                lock (locker)
                {
                    DateTime dayToday = DateTime.Now.Date;
                    DateTime dayofLastLog = System.IO.File.GetLastWriteTime(file1).Date;
                    if (dayToday > dayofLastLog)
                    {
                        dataMove();
                    }
                    System.IO.File.AppendAllText(file1, saveToLog);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Write Log Ex: " + ex);
                addRecord("LogWrite.cs" + "¦" + "Write Log Ex: " + ex.Message);
                addRecord("LogWrite.cs" + "¦" + "Write Log Ex: " + ex.StackTrace);
                addRecord("LogWrite.cs" + "¦" + "Write Log Ex: " + ex.Source);
                addRecord("LogWrite.cs" + "¦" + "Write Log Ex: " + ex.InnerException);
                var insights = new System.Collections.Generic.Dictionary<string, string>{
                    {    "FileName","LogWrite.cs" },
                    {    "Where", "WriteLine" },
                    {    "Issue",ex.Message }
                };
                Xamarin.Insights.Report(ex, insights, Xamarin.Insights.Severity.Warning);
            }
        }
        /// <summary>
        /// Appends a new line holding only the DatabaseTable.cs marker between separators, with no
        /// timestamp.
        /// </summary>
        public void WriteLine()
        {
            try
            {
                lock (locker)
                {
                    System.IO.File.AppendAllText(file1, "\r\n " + "¦DatabaseTable.cs" + "¦");
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Write Log Ex: " + ex);
                addRecord("LogWrite.cs" + "¦" + "Write Log Ex: " + ex.Message);
                addRecord("LogWrite.cs" + "¦" + "Write Log Ex: " + ex.StackTrace);
                addRecord("LogWrite.cs" + "¦" + "Write Log Ex: " + ex.Source);
                addRecord("LogWrite.cs" + "¦" + "Write Log Ex: " + ex.InnerException);
                var insights = new System.Collections.Generic.Dictionary<string, string>{
                    {    "FileName","LogWrite.cs" },
                    {    "Where", "WriteLine 2" },
                    {    "Issue",ex.Message }
                };
                Xamarin.Insights.Report(ex, insights, Xamarin.Insights.Severity.Warning);
            }
        }
        /// <summary>
        /// Keeps only the last 50000 space-separated tokens of log1.
        /// </summary>
        public void checkSize()
        {

            // Tokens are split on single spaces, so repeated spaces count as empty tokens.
            // Example: 60000 tokens give a start index of 10000, keeping tokens 10000 to 59999,
            // each followed by one space. Fewer than 50000 tokens leave the file untouched. This
            // method does not take the lock.
            string[] words = File.ReadAllText(file1).Split(' ');
            if (words.Length >= 50000)
            {
                update = "";
                for (var i = words.Length - 50000; i < words.Length; i++)
                {
                    update = update + words[i] + " ";
                }
                File.WriteAllText(file1, update);
            }
        }

        public void uploadString()
        {
            var wc = new System.Net.WebClient();

            byte[] response = wc.UploadFile("address", file1);
            System.Console.WriteLine("\nResponse Received.The contents of the file uploaded are:\n{0}",
                                      System.Text.Encoding.ASCII.GetString(response));
        }
        /// <summary>
        /// Returns the file's text. A missing file is first created holding " ____new Log___", so
        /// the caller gets that placeholder instead of an empty string.
        /// </summary>
        public string getLogFileText(string _filename)
        {
            string text = "";
            if (System.IO.File.Exists(_filename))
            {
                text = System.IO.File.ReadAllText(_filename);
                return text;
            }
            else
            {
                System.IO.File.WriteAllText(_filename, " ____new Log___");
                text = System.IO.File.ReadAllText(_filename);
                return text;
            }
        }
        /// <summary>
        /// Same as getLogFileText, fixed to log1.
        /// </summary>
        public string getLogFile()
        {
            string text = "";
            if (System.IO.File.Exists(file1))
            {
                text = System.IO.File.ReadAllText(file1);
                return text;
            }
            else
            {
                System.IO.File.WriteAllText(file1, " ____new Log___");
                text = System.IO.File.ReadAllText(file1);
                return text;
            }
        }


        /// <summary>
        /// Overwrites log1 with a cleared marker instead of deleting it, so the file keeps
        /// existing.
        /// </summary>
        public void deleteLogFileText()
        {
            System.IO.File.WriteAllText(file1, "_____________Log cleared___________");
        }
        /// <summary>
        /// Empties the file but keeps it, creating it if missing.
        /// </summary>
        public void deleteLogFile(string _filename)
        {
            System.IO.File.WriteAllText(_filename, "");

        }


        /// <summary>
        /// Uploads the logs with Reason sent as the rsn query value. The work runs on a thread-pool
        /// task, and exceptions from it surface through the await and are logged and reported here,
        /// so nothing is thrown to the caller.
        /// </summary>
        public async Task uploadv2(String Reason)
        {
            try
            {
                // MyDocuments and Personal name the same special folder, so these paths match
                // file1 and file2.
                string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "log1.txt");
                string filename2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "log2.txt");

                //Run in background
                await Task.Run(async () =>
                    {
                        LoginDetails loginrecord;
                        // App.appSettings is preferred; otherwise the first stored login row is
                        // used. An empty login table throws here and ends in the catch below.
                        if (App.appSettings != null)
                        {
                            loginrecord = App.appSettings;

                        }
                        else {
                            loginrecord = App.Database.GetLoginDetails()[0];
                        }
                        addRecord("LogWrite.cs" + "¦" + "########################################################################");
                        addRecord("LogWrite.cs" + "¦" + "Device ID: " + loginrecord.Id);
                        addRecord("LogWrite.cs" + "¦" + "Unique Code: " + loginrecord.UniqueCode);
                        // The data pin itself is never logged, only whether one exists.
                        addRecord("LogWrite.cs" + "¦" + "Data Pin: " + (string.IsNullOrEmpty(loginrecord.DataPin) ? "" : "****"));
                        addRecord("LogWrite.cs" + "¦" + "App Version: " + loginrecord.appVersion);
                        addRecord("LogWrite.cs" + "¦" + "PhoneNum: " + loginrecord.phoneNum);
                        addRecord("LogWrite.cs" + "¦" + "Push Token: " + App.Database.GetAndroidToken().Token);
                        addRecord("LogWrite.cs" + "¦" + "########################################################################");

                        var memInfo = new global::Android.App.ActivityManager.MemoryInfo();
                        var activityManager = MainActivity.activityManager;
                        if (activityManager != null)
                        {
                            activityManager.GetMemoryInfo(memInfo);
                            // Dividing by 1048576, the bytes in one mebibyte, gives whole
                            // megabytes, truncated. For example, 3221225472 bytes gives 3072.
                            addRecord("LogWrite.cs" + "¦" + "Total memory: " + (memInfo.TotalMem / 1048576L) + "Mb");
                            addRecord("LogWrite.cs" + "¦" + "Available emory: " + (memInfo.AvailMem / 1048576L) + "Mb");
                            addRecord("LogWrite.cs" + "¦" + "MemoryLow: " + memInfo.LowMemory.ToString());
                            addRecord("LogWrite.cs" + "¦" + "Threshold: " + (memInfo.Threshold / 1048576L));
                            addRecord("LogWrite.cs" + "¦" + "########################################################################");


                        }
                        //create DB Log file and append to general log file 
                        readAndWriteBDTables();

                        var request = new System.Net.WebClient();
                        request.Headers.Add(
                         "Content-Type",
                         "multipart/form-data; boundary=----------V2ymHFg03ehbqgZCaKO6jy");
                        // log2 is read before log1 and both are sent in that order, so older
                        // records come first. The header, memory and table records were appended
                        // before this read, so they are part of the upload.
                        string dataLog2 = System.IO.File.ReadAllText(filename2);
                        string dataLog1 = System.IO.File.ReadAllText(filename);
                        byte[] data = System.Text.Encoding.UTF8.GetBytes(dataLog2 + dataLog1);

                        // The byte array is empty only when both files are empty. In that case
                        // nothing is sent and no notification is shown.
                        if (data.Length != 0 && data != null)
                        {

                            // Credentials come from GetLogin, not from the loginrecord used for
                            // the header above.
                            LoginDetails loginRecord = App.Database.GetLogin();

                            List<jobDetails> jobsRecord = App.Database.GetJobDescriptionList();

                            string pin = loginRecord.DataPin;
                            string uniqueCode = loginRecord.UniqueCode;

                            // The query tail is the unique code, then "&pin=" and the pin, then
                            // "&rsn=" and the reason, appended directly to App.UploadLogFile. For
                            // example, code ABC, pin 1234 and reason manual give
                            // ABC&pin=1234&rsn=manual.
                            string credentials = uniqueCode + "&pin=" + pin;
                            string reason = "&rsn=" + Reason;
                            Uri uri = new Uri(App.UploadLogFile + credentials + reason);
                            // The logged URL shows the pin as ****.
                            addRecord("LogWrite.cs" + "¦" + "Upload URL: " + App.UploadLogFile + uniqueCode + "&pin=****" + reason);
                            var response = await request.UploadDataTaskAsync(uri, "POST", data);
                            reply = System.Text.Encoding.UTF8.GetString(response, 0, response.Length);
                            addRecord("LogWrite.cs" + "¦" + "1: " + reply);

                            // Success requires this exact XML reply. Any other text, even one
                            // differing only in whitespace, counts as failure and leaves both
                            // files unchanged.
                            if (reply.Equals(@"<?xml version=""1.0"" encoding=""utf-8""?><string>OK</string>"))
                            {
                                new localNotification().sendLocalNotification("Sending logs to Driven", "Log file successfully uploaded.", 1);
                                // Both files are emptied only after a confirmed upload; records added to
                                // log1 after it was read are kept.
                                lock (locker)
                                {
                                    // Example: if dataLog1 was 800 characters and 120 were
                                    // appended since, log1 keeps just those 120. If log1 no longer
                                    // starts with the uploaded text, as after a rotation, it is
                                    // kept whole.
                                    string notUploaded = System.IO.File.ReadAllText(filename);
                                    System.IO.File.WriteAllText(filename, notUploaded.StartsWith(dataLog1) ? notUploaded.Substring(dataLog1.Length) : notUploaded);
                                    System.IO.File.WriteAllText(filename2, "");
                                }
                            }
                            else
                            {
                                new localNotification().sendLocalNotification("Sending logs error", "Cannot upload logs. Server reply: " + reply, 1);
                            }

                        }


                    });
            }
            catch (Exception ex)
            {
                addRecord("LogWrite.cs" + "¦" + "Upload Exception: " + ex);
                addRecord("LogWrite.cs" + "¦" + "Upload Exception: " + ex.Source);
                addRecord("LogWrite.cs" + "¦" + "Upload Exception: " + ex.StackTrace);
                addRecord("LogWrite.cs" + "¦" + "Upload Exception: " + ex.TargetSite);
                addRecord("LogWrite.cs" + "¦" + "Upload Exception: " + ex.Message);
                var insights = new System.Collections.Generic.Dictionary<string, string>{

                            { "FileName", "LogWrite.cs" },
                            { "Where", "uploadv2" },
                            { "Issue", ex.Message }
                        };
                Xamarin.Insights.Report(ex, insights, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Dumps five sections into log1 through addRecord and ObjectDumper. HistoryTable is filled
        /// from GetLoginDetails, the same query used for loginDetailsTable.
        /// </summary>
        private void readAndWriteBDTables()
        {
            var _trackingLogs = App.Database.GetTracklingLogs();
            var loginRecords = App.Database.GetLoginDetails();
            var _jobDetailsList = App.Database.GetjobDetailsList();
            var _jobPointsList = App.Database.GetJobPointsList();
            var _historyList = App.Database.GetLoginDetails();

            dumpTableToText("trackingLogsTable", _trackingLogs);
            dumpTableToText("loginDetailsTable", loginRecords);
            dumpTableToText("getJobDetailsTable", _jobDetailsList);
            dumpTableToText("getJobPointTable", _jobPointsList);
            dumpTableToText("HistoryTable", _historyList);



        }

        /// <summary>
        /// Each table is bracketed by START and Finish records so its rows can be found in the log,
        /// and rows are passed one by one to ObjectDumper.Write. An empty list produces just the
        /// two markers.
        /// </summary>
        private void dumpTableToText<T>(string tableName, System.Collections.Generic.List<T> tableData)
        {
            addRecord("¦DatabaseTable.cs¦" + "-------------------" + tableName + "--------START---------");
            foreach (T trackRecord in tableData)
            {
                driverNavigationApp.Android.Services.ObjectDumper.Write(trackRecord);
            }
            addRecord("¦DatabaseTable.cs¦" + "-------------------" + tableName + "--------Finish---------");
        }

    }



}
