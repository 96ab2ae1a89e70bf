// Stand-in for Mono.Android's views, widgets, graphics, media, network, telephony, location
// and support-library calls, acting on the device state in StandIn.Phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using StandIn;

namespace Android.Views
{
    public enum LayerType { None = 0, Software = 1, Hardware = 2 }
    public interface IWindowManager { }

    public class View : Java.Lang.Object
    {
        public View() { }
        public View(Context context) { Context = context; }
        public Context Context { get; internal set; }
        public int Id { get; set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public bool Focusable { get; set; } = true;
        public bool FocusableInTouchMode { get; set; } = true;
        public bool Clickable { get; set; } = true;
        public LayerType LayerType { get; private set; }
        public int Invalidations { get; private set; }
        public event EventHandler Click;

        /// <summary>
        /// The paint argument is ignored in this stub; Android uses it when the layer is composed.
        /// </summary>
        public void SetLayerType(LayerType type, Graphics.Paint paint) => LayerType = type;
        /// <summary>
        /// This stub only counts the call, while Android also schedules a redraw of the view.
        /// </summary>
        public void Invalidate() => Invalidations++;
        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public T FindViewById<T>(int id) where T : View => (T)FindView(id);
        internal virtual View FindView(int id) => Id == id ? this : null;

        /// <summary>Called as the window's views are taken down, as when the activity is destroyed.</summary>
        protected internal virtual void OnDetachedFromWindow() { }
    }

    public class ViewGroup : View
    {
        public ViewGroup() { }
        public ViewGroup(Context context) : base(context) { }
        public List<View> Children { get; } = new List<View>();
        public void AddView(View child) => Children.Add(child);
        public void RemoveAllViews() => Children.Clear();
        internal override View FindView(int id) => base.FindView(id) ?? Children.Select(c => c.FindView(id)).FirstOrDefault(v => v != null);

        protected virtual bool DrawChild(Graphics.Canvas canvas, View child, long drawingTime)
        {
            canvas.Record("drawChild " + child.GetType().Name);
            return true;
        }

        /// <summary>A draw pass at the given size: each child through DrawChild.</summary>
        public void Draw(Graphics.Canvas canvas)
        {
            Width = canvas.Width;
            Height = canvas.Height;
            foreach (var child in Children) DrawChild(canvas, child, Phone.Clock);
        }
    }

    /// <summary>Builds the views of a layout file in the app's Resources/layout folder.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        internal LayoutInflater(Context context) { this.context = context; }

        /// <summary>
        /// The root argument is ignored in this stub; Android's Inflate with a non-null root
        /// attaches the new views to it and returns the root.
        /// </summary>
        public View Inflate(int resource, ViewGroup root)
        {
            // A missing layout throws InvalidOperationException in this stub, whereas Android
            // throws Resources.NotFoundException.
            var file = Phone.ResourceFile("layout", Phone.ResourceName("Layout", resource)) ?? throw new InvalidOperationException("Resources$NotFoundException: layout " + resource);
            return Build(XDocument.Load(file).Root);
        }

        View Build(XElement element)
        {
            // A tag that names no widget becomes a plain ViewGroup or View here, whereas Android
            // fails the inflation with an InflateException.
            var type = typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName) ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(XName.Get("id", "http://schemas.android.com/apk/res/android"));
            if (id != null) view.Id = Phone.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
            var text = (string)element.Attribute(XName.Get("text", "http://schemas.android.com/apk/res/android"));
            if (text != null && view is Widget.TextView textView) textView.Text = text;
            foreach (var child in element.Elements()) ((ViewGroup)view).AddView(Build(child));
            return view;
        }
    }
}

namespace Android.Widget
{
    public class TextView : Views.View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
    }

    public class Button : TextView { public Button(Context context) : base(context) { } }
    public class EditText : TextView { public EditText(Context context) : base(context) { } }
    public class LinearLayout : Views.ViewGroup { public LinearLayout(Context context) : base(context) { } }
    public class TimePicker : Views.View { public TimePicker(Context context) : base(context) { } }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public static Color FromArgb(int a, int r, int g, int b) => new Color((a << 24) | (r << 16) | (g << 8) | b);
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Aqua => new Color(unchecked((int)0xFF00FFFF));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Transparent => new Color(0);
        public int ToArgb() => argb;
        public static implicit operator int(Color color) => color.argb;
        public override string ToString() => "#" + argb.ToString("X8");
    }

    public class Bitmap : Java.Lang.Object
    {
        public string Name { get; internal set; }
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the drawable has no file, as Android gives for an undecodable resource.</summary>
        public static Bitmap DecodeResource(Content.Res.Resources res, int id)
        {
            var name = Phone.ResourceName("Drawable", id);
            return Phone.ResourceFile("drawable", name) == null ? null : new Bitmap { Name = name };
        }
    }

    public class Path : Java.Lang.Object
    {
        public enum Direction { Cw, Ccw }
        public List<string> Shapes { get; } = new List<string>();
        public void AddCircle(float x, float y, float radius, Direction dir) => Shapes.Add($"circle({x},{y},r={radius})");
        public override string ToString() => string.Join(" ", Shapes);
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style { Fill, Stroke, FillAndStroke }
        public bool AntiAlias { get; set; }
        public float StrokeWidth { get; set; }
        public Color Color { get; set; }
        public Style PaintStyle { get; private set; }
        public void SetStyle(Style style) => PaintStyle = style;
    }

    /// <summary>Records each operation in Phone.CanvasOps.</summary>
    public class Canvas : Java.Lang.Object
    {
        int saves;
        public Canvas(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        internal void Record(string op) => Phone.Record(Phone.CanvasOps, op);
        public int Save() { Record("save"); return ++saves; }
        /// <summary>
        /// More restores than saves throw InvalidOperationException here, where Android throws
        /// IllegalStateException.
        /// </summary>
        public void Restore() { if (saves == 0) throw new InvalidOperationException("Underflow in restore"); saves--; Record("restore"); }
        /// <summary>
        /// This always returns true, while Android returns false when the clip that results is
        /// empty.
        /// </summary>
        public bool ClipPath(Path path) { Record("clip " + path); return true; }
        public void DrawPath(Path path, Paint paint) => Record($"draw {path} {paint.PaintStyle} width={paint.StrokeWidth} color={paint.Color}");
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }
}

namespace Android.Graphics.Drawables.Shapes { internal class Placeholder { } }

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        public string Name { get; private set; }

        /// <summary>Null when the raw resource has no file to prepare.</summary>
        public static MediaPlayer Create(Context context, int resid)
        {
            var name = Phone.ResourceName("Raw", resid);
            return Phone.ResourceFile("raw", name) == null ? null : new MediaPlayer { Name = name };
        }

        bool released;

        public void Start()
        {
            // Starting after Release throws InvalidOperationException in this stub; Android throws
            // IllegalStateException.
            if (released) throw new InvalidOperationException("IllegalStateException: MediaPlayer released");
            Phone.Record(Phone.PlayedSounds, Name);
        }

        public void Release() => released = true;
    }

    public enum RingtoneType { Notification = 2 }

    public static class RingtoneManager
    {
        public static Net.Uri GetDefaultUri(RingtoneType type) => new Net.Uri("content://settings/system/notification_sound");
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        internal Uri(string text) { this.text = text; }
        public override string ToString() => text;
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public class NetworkInfo : Java.Lang.Object
    {
        public enum State { Connected, Disconnected }
        readonly bool connected;
        internal NetworkInfo(bool connected) { this.connected = connected; }
        public bool IsConnected => connected;
        public State GetState() => connected ? State.Connected : State.Disconnected;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Phone.WifiConnected || Phone.MobileConnected ? new NetworkInfo(true) : null;

        /// <summary>Null for a network type the device lacks.</summary>
        public NetworkInfo GetNetworkInfo(ConnectivityType type) => type == ConnectivityType.Wifi
            ? Phone.HasWifi ? new NetworkInfo(Phone.WifiConnected) : null
            : Phone.HasMobile ? new NetworkInfo(Phone.MobileConnected) : null;
    }
}

namespace Android.Net.Wifi { internal class Placeholder { } }

namespace Android.Telephony
{
    /// <summary>Each read needs READ_PHONE_STATE, as on Android.</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        static string Read(string value)
        {
            if (!Phone.Granted.Contains("android.permission.READ_PHONE_STATE")) throw new Java.Lang.SecurityException("getSimSerialNumber: Neither user nor current process has android.permission.READ_PHONE_STATE.");
            return value;
        }

        public string SimSerialNumber => Read(Phone.SimSerialNumber);
        public string Line1Number => Read(Phone.Line1Number);
        public string DeviceId => Read(Phone.DeviceId);
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public long Time { get; set; }
        public float Accuracy { get; set; }
        public float Speed { get; set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps", NetworkProvider = "network";
        public bool IsProviderEnabled(string provider) => provider == GpsProvider ? Phone.GpsEnabled : Phone.NetworkLocationEnabled;
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            Phone.Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Builder : Android.App.NotificationBuilder<Builder>
        {
            public Builder(Context context) { }
            public Builder SetStyle(BigTextStyle style)
            {
                notification.BigText = style.Text;
                notification.BigTitle = style.Title;
                return this;
            }
        }

        public class BigTextStyle
        {
            internal string Text, Title;
            public BigTextStyle BigText(string text) { Text = text; return this; }
            public BigTextStyle SetBigContentTitle(string title) { Title = title; return this; }
        }
    }

    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
    }
}
