// Stand-in for the dispatch server and for Google Directions, on loopback. It records each
// request; the log upload is answered with the server's XML OK when its body is not empty,
// the other dispatch calls with OK, and a Directions query with routes computed from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace StandIn.Server
{
    public class ServerRequest
    {
        public string Method, Path, Query, Body;
    }

    public class StandInServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public string BaseUrl { get; }
        public string DirectionsUrl => BaseUrl + "maps/api/directions/";
        public List<ServerRequest> Requests { get; } = new List<ServerRequest>();
        /// <summary>When set, the dispatch calls (not Directions) get this status code and no OK.</summary>
        public HttpStatusCode? FailDispatch { get; set; }

        public StandInServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            listener.BeginGetContext(Serve, null);
        }

        public List<ServerRequest> RequestsTo(string path) { lock (Requests) return Requests.Where(r => r.Path.Contains(path)).ToList(); }

        void Serve(IAsyncResult result)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(result); listener.BeginGetContext(Serve, null); }
            catch (Exception) { return; }
            var request = new ServerRequest
            {
                Method = context.Request.HttpMethod,
                Path = context.Request.Url.AbsolutePath,
                Query = context.Request.Url.Query,
                Body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()
            };
            lock (Requests) Requests.Add(request);
            string reply;
            if (request.Path.EndsWith("/directions/json"))
                reply = Directions(HttpUtility.ParseQueryString(request.Query));
            else if (FailDispatch != null)
            {
                context.Response.StatusCode = (int)FailDispatch;
                reply = "FAILED";
            }
            else if (request.Path.Contains("uploadLog"))
                reply = request.Body.Length == 0 ? "EMPTY" : @"<?xml version=""1.0"" encoding=""utf-8""?><string>OK</string>";
            else
                reply = "OK";
            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static double[] Point(string text)
        {
            var parts = text.Split(',');
            return new[] { double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture) };
        }

        static object Literal(double[] p) => new { lat = p[0], lng = p[1] };

        /// <summary>One leg per pair of points (origin, waypoints, destination), two steps a leg through its midpoint.</summary>
        static string Directions(System.Collections.Specialized.NameValueCollection query)
        {
            var points = new List<double[]> { Point(query["origin"]) };
            // Origin, waypoints and destination are read only as lat,lng pairs, while Google
            // Directions also accepts addresses and place names there.
            points.AddRange((query["waypoints"] ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries).Select(Point));
            points.Add(Point(query["destination"]));
            var legs = new List<object>();
            var line = new List<double[]> { points[0] };
            for (int i = 0; i + 1 < points.Count; i++)
            {
                var a = points[i];
                var b = points[i + 1];
                var mid = new[] { (a[0] + b[0]) / 2, (a[1] + b[1]) / 2 };
                // Legs and steps carry only their start and end locations, while Google's also
                // give distance and duration, and for steps instructions and a polyline.
                legs.Add(new
                {
                    start_location = Literal(a),
                    end_location = Literal(b),
                    steps = new[] { new { start_location = Literal(a), end_location = Literal(mid) }, new { start_location = Literal(mid), end_location = Literal(b) } }
                });
                line.Add(mid);
                line.Add(b);
            }
            return JsonConvert.SerializeObject(new { status = "OK", routes = new[] { new { legs, overview_polyline = new { points = Encode(line) } } } });
        }

        /// <summary>The encoded polyline format: each coordinate as a signed delta in 1e-5 degrees, five bits a character.</summary>
        public static string Encode(IEnumerable<double[]> points)
        {
            var text = new StringBuilder();
            long lastLat = 0, lastLng = 0;
            foreach (var p in points)
            {
                long lat = (long)Math.Round(p[0] * 1e5), lng = (long)Math.Round(p[1] * 1e5);
                foreach (var delta in new[] { lat - lastLat, lng - lastLng })
                {
                    long value = delta < 0 ? ~(delta << 1) : delta << 1;
                    while (value >= 0x20)
                    {
                        text.Append((char)((0x20 | (value & 0x1f)) + 63));
                        value >>= 5;
                    }
                    text.Append((char)(value + 63));
                }
                lastLat = lat;
                lastLng = lng;
            }
            return text.ToString();
        }

        public void Dispose() => listener.Close();
    }
}
