// Stand-in for Google Play services: the API client, the fused location provider and the maps
// model. A fix that StandIn.Host.DeliverLocation hands in reaches the registered listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using StandIn;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public int ErrorCode { get; internal set; }
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object { }

    public class GoogleApiClient : Java.Lang.Object
    {
        readonly List<IConnectionCallbacks> callbacks = new List<IConnectionCallbacks>();
        readonly List<IOnConnectionFailedListener> failed = new List<IOnConnectionFailedListener>();
        public bool IsConnected { get; private set; }

        /// <summary>Connected when the device has Play services; the callbacks hear either way.</summary>
        public void Connect()
        {
            // Both outcomes reach the listeners synchronously, before Connect returns, while in
            // Google Play services connect works asynchronously and the callbacks come later.
            if (!Phone.HasPlayServices)
            {
                failed.ForEach(l => l.OnConnectionFailed(new ConnectionResult { ErrorCode = 1 }));
                return;
            }
            IsConnected = true;
            callbacks.ForEach(c => c.OnConnected(null));
        }

        public void Disconnect()
        {
            IsConnected = false;
            Location.LocationServices.FusedLocationApi.Forget(this);
        }

        public interface IConnectionCallbacks
        {
            void OnConnected(Android.OS.Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public class Builder
        {
            readonly GoogleApiClient client = new GoogleApiClient();
            /// <summary>
            /// The context is dropped here, while the real builder needs it to reach Play services.
            /// </summary>
            public Builder(Context context) { }
            public Builder AddConnectionCallbacks(IConnectionCallbacks listener) { client.callbacks.Add(listener); return this; }
            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener) { client.failed.Add(listener); return this; }
            /// <summary>
            /// The API is not recorded, so location requests work on a client built without any
            /// AddApi call, while a real client only offers the APIs it was built with.
            /// </summary>
            public Builder AddApi(Api api) => this;
            public GoogleApiClient Build() => client;
        }
    }
}

namespace Android.Gms.Location
{
    using Android.Gms.Common.Apis;

    public interface ILocationListener
    {
        void OnLocationChanged(Android.Locations.Location location);
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public int Priority { get; private set; }
        public long Interval { get; private set; }
        public long FastestInterval { get; private set; }
        public LocationRequest SetPriority(int priority) { Priority = priority; return this; }
        public LocationRequest SetInterval(long ms) { Interval = ms; return this; }
        public LocationRequest SetFastestInterval(long ms) { FastestInterval = ms; return this; }
    }

    public static class LocationServices
    {
        public static readonly Api Api = new Api();
        public static readonly FusedLocationProviderApi FusedLocationApi = new FusedLocationProviderApi();
    }

    /// <summary>One request per listener: a new request for the same listener replaces the old.</summary>
    public class FusedLocationProviderApi
    {
        readonly List<(GoogleApiClient client, ILocationListener listener, LocationRequest request)> requests = new List<(GoogleApiClient, ILocationListener, LocationRequest)>();

        public void RequestLocationUpdates(GoogleApiClient client, LocationRequest request, ILocationListener listener)
        {
            if (!client.IsConnected) throw new InvalidOperationException("GoogleApiClient is not connected yet.");
            lock (requests)
            {
                requests.RemoveAll(r => r.listener == listener);
                requests.Add((client, listener, new LocationRequest().SetPriority(request.Priority).SetInterval(request.Interval).SetFastestInterval(request.FastestInterval)));
            }
        }

        public void RemoveLocationUpdates(GoogleApiClient client, ILocationListener listener) { lock (requests) requests.RemoveAll(r => r.listener == listener); }
        /// <summary>Drops the client's requests; null drops all, as when the app's process dies.</summary>
        internal void Forget(GoogleApiClient client) { lock (requests) requests.RemoveAll(r => client == null || r.client == client); }
        public IReadOnlyList<ILocationListener> Listeners { get { lock (requests) return requests.Select(r => r.listener).ToList(); } }
        public LocationRequest RequestOf(ILocationListener listener) { lock (requests) return requests.FirstOrDefault(r => r.listener == listener).request; }
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public class GoogleMap : Java.Lang.Object
    {
        public bool MyLocationEnabled { get; set; }
        public List<MarkerOptions> Markers { get; } = new List<MarkerOptions>();
        public List<PolylineOptions> Polylines { get; } = new List<PolylineOptions>();
        public Marker AddMarker(MarkerOptions options) { lock (Markers) Markers.Add(options); return new Marker(); }
        public Polyline AddPolyline(PolylineOptions options) { lock (Polylines) Polylines.Add(options); return new Polyline(); }
    }

    public class MapView : Android.Views.View
    {
        public MapView(Context context) : base(context) { }
        public GoogleMap Map { get; } = new GoogleMap();
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class Marker : Java.Lang.Object { }
    public class Polyline : Java.Lang.Object { }

    public class BitmapDescriptor : Java.Lang.Object
    {
        public int ResourceId { get; internal set; }
        public string Name => Phone.ResourceName("Drawable", ResourceId);
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor { ResourceId = resourceId };
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions InvokeIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class PolylineOptions : Java.Lang.Object
    {
        public List<LatLng> Points { get; } = new List<LatLng>();
        public int Color { get; private set; } = unchecked((int)0xFF000000);
        public PolylineOptions InvokeColor(int color) { Color = color; return this; }
        public PolylineOptions Add(LatLng point) { Points.Add(point); return this; }
    }
}

// Namespaces the app names in usings and calls nothing from.
namespace Android.Gms.Gcm { internal class Placeholder { } }
namespace Android.Gms.Gcm.Iid { internal class Placeholder { } }
