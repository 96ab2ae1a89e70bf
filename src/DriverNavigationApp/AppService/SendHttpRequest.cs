/*
 * Sends registration details, tracking logs and messages to the dispatch server as JSON POSTs over
 * one shared HttpClient. Each public method goes through post, which joins the base URL and a
 * relative path and returns true only for a success status whose body is exactly "OK". When a call
 * throws, report logs it and sends a warning to Insights. No public method rethrows, and only
 * sendTrackLog keeps a copy of what the server did not take.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using Newtonsoft.Json;
using Xamarin;
using Xamarin.Forms;

namespace DriverNavigationApp.AppService
{
    /// <summary>
    /// Posts to the dispatch server. A call counts as taken only when the server answers "OK".
    /// </summary>
    public class SendHttpRequest
    {
        /// <summary>
        /// Static, so every instance shares one client and its connections.
        /// </summary>
        static HttpClient client = new HttpClient();
        /// <summary>
        /// When null, post reads App.driverServer on every call, so a changed DRIVER_SERVER_URL
        /// takes effect without a new instance.
        /// </summary>
        string serverUrl;

        public SendHttpRequest() : this(null)
        {
        }

        /// <summary>null means the configured server.</summary>
        public SendHttpRequest(string serverUrl)
        {
            this.serverUrl = serverUrl;
        }

        async Task<bool> post(string path, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await client.PostAsync((serverUrl ?? App.driverServer) + path, content);
            string reply = await response.Content.ReadAsStringAsync();
            // The comparison is exact and case-sensitive: a reply of "ok", "OK\n" or a JSON-quoted
            // "\"OK\"" counts as not taken.
            return response.IsSuccessStatusCode && reply.Equals("OK");
        }

        void report(Exception ex, string where)
        {
            // Only the exception message goes to the log line; the whole exception goes to
            // Insights.
            DependencyService.Get<IReadFiles>().addRecord("SendHttpRequest.cs¦" + where + " failed: " + ex.Message);
            var attributes = new Dictionary<string, string>
            {
                { "FileName", "SendHttpRequest.cs" },
                { "Where", where },
                { "Issue", ex.Message }
            };
            Insights.Report(ex, attributes, Insights.Severity.Warning);
        }

        /// <summary>Posts the device details, the push token and the login to the server.</summary>
        public async Task resendRegistrationDetails()
        {
            try
            {
                androidToken token = App.Database.GetAndroidToken();
                // A stored token row takes precedence over App.PushToken, and the first stored
                // login is used when App.appSettings is unset; either can still be null and is
                // then sent as null.
                bool taken = await post("api/register", new
                {
                    device = App.platformDetails,
                    token = token == null ? App.PushToken : token.Token,
                    login = App.appSettings ?? App.Database.GetLogin()
                });
                // A false result is only logged; nothing is retried or stored.
                DependencyService.Get<IReadFiles>().addRecord("SendHttpRequest.cs¦Registration details sent, taken=" + taken);
            }
            catch (Exception ex)
            {
                report(ex, "resendRegistrationDetails");
            }
        }

        /// <summary>A log the server did not take is stored with badLog = 1.</summary>
        public async Task sendTrackLog(trackingLogs log, string source)
        {
            log.source = source;
            // Stays false when post throws, so a network failure and a reply other than "OK" both
            // end in the store below.
            bool taken = false;
            try
            {
                // code is null when no login is loaded; the body has two members, code and log.
                taken = await post("api/trackLog", new { code = App.appSettings == null ? null : App.appSettings.UniqueCode, log });
            }
            catch (Exception ex)
            {
                report(ex, "sendTrackLog");
            }
            if (!taken)
            {
                // source was set before sending, so the stored row keeps it, and badLog = 1 marks
                // the row as one the server did not take.
                log.badLog = 1;
                App.Database.SaveTrackingLog(log);
            }
        }

        public async Task sendMessage(Message message)
        {
            try
            {
                bool taken = await post("api/message", message);
                // A null data reads as an empty string in this log line.
                DependencyService.Get<IReadFiles>().addRecord("SendHttpRequest.cs¦Message " + message.data + " sent, taken=" + taken);
            }
            catch (Exception ex)
            {
                report(ex, "sendMessage");
            }
        }
    }
}
