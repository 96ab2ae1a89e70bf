// Stand-in for Xamarin.Forms.Platform.Android and Xamarin.Forms.Maps (with its Android
// renderer): Forms.Init, the application activity that loads the app and makes renderers for
// its elements, the renderer bases, and a Map whose native control records markers and lines.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static Android.Content.Context Context { get; internal set; }

        /// <summary>Sets the platform services and registers the renderers and dependencies of the loaded assemblies.</summary>
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            /// <summary>
            /// The theme is fixed at Light here, while Xamarin.Forms reads it from the device's UI
            /// mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// The action runs at once on the calling thread, while Xamarin.Forms posts it to the
            /// main looper.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => throw new NotSupportedException("No animation ticker on the stand-in device");
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch { NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Large => 22, _ => 18 };
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the stand-in device");
            /// <summary>
            /// Nothing opens here; Xamarin.Forms starts an activity that views the URI.
            /// </summary>
            public void OpenUriAction(Uri uri) { }
            /// <summary>
            /// The callback fires once, on a thread-pool thread, and its result is ignored, while
            /// Xamarin.Forms repeats it on the main thread for as long as it returns true.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) => new Timer(_ => callback(), null, interval, Timeout.InfiniteTimeSpan);
            public void QuitApplication() { }
            /// <summary>
            /// The view is never measured in this stub: the constraints come back as the size,
            /// where Xamarin.Forms measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(widthConstraint, heightConstraint));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            global::Android.Graphics.Color.FromArgb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            RemoveAllViews();
            AddView(control);
        }
    }

    public abstract class ViewRenderer : ViewRenderer<View, global::Android.Views.View> { }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (Control == null) SetNativeControl(new global::Android.Widget.Button(Context));
            Control.Text = e.NewElement.Text;
            Control.Click += (s, a) => ((IButtonController)Element).SendClicked();
        }
    }

    public class TimePickerRenderer : ViewRenderer<TimePicker, global::Android.Widget.EditText>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            if (Control == null) SetNativeControl(new global::Android.Widget.EditText(Context));
        }
    }

    public class NavigationRenderer : VisualElementRenderer<NavigationPage> { }

    public class FormsApplicationActivity : global::Android.App.Activity
    {
        public List<IVisualElementRenderer> Renderers { get; } = new List<IVisualElementRenderer>();

        /// <summary>Sets Application.Current, makes a renderer for each element that has one (and disposes it when the element leaves), and shows the main page.</summary>
        public void LoadApplication(Application application)
        {
            Application.Current = application;
            Render(application.MainPage, true);
            application.DescendantAdded += (s, e) => Render(e.Element, false);
            application.DescendantRemoved += (s, e) => Unrender(e.Element);
            application.MainPage.SendAppearing();
        }

        /// <summary>DescendantAdded names each new descendant, so only the first render walks the children.</summary>
        void Render(Element element, bool withChildren)
        {
            var type = element is VisualElement ? Registrar.Registered.GetHandlerType(element.GetType()) : null;
            if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
            {
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(type);
                ((global::Android.Views.View)renderer).Context = this;
                lock (Renderers) Renderers.Add(renderer);
                renderer.SetElement((VisualElement)element);
            }
            if (withChildren)
                foreach (var child in ((IElementController)element).LogicalChildren.ToList()) Render(child, true);
        }

        /// <summary>DescendantRemoved also names each descendant of a removed element.</summary>
        void Unrender(Element element)
        {
            IVisualElementRenderer renderer;
            lock (Renderers)
            {
                renderer = Renderers.FirstOrDefault(r => r.Element == element);
                Renderers.Remove(renderer);
            }
            (renderer as IDisposable)?.Dispose();
        }

        /// <summary>Android detaches the window's views; Xamarin.Forms disposes no renderer here.</summary>
        protected internal override void OnDestroy()
        {
            base.OnDestroy();
            lock (Renderers)
                foreach (var renderer in Renderers) ((global::Android.Views.View)renderer).OnDetachedFromWindow();
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>Nothing to set up: the stand-in map needs no Play services key.</summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }
    }
}

namespace Xamarin.Forms.Maps
{
    public class Map : View { }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            if (Control == null) SetNativeControl(new global::Android.Gms.Maps.MapView(Context));
        }
    }
}
