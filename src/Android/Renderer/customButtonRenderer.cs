/*
 * Android renderer registered for every Xamarin.Forms Button that clips the button's native child
 * views to a centered circle and then strokes a white ring along that circle. On first attach,
 * OnElementChanged switches the view to a software layer on API levels below 21. A BorderColor
 * change forces a redraw so DrawChild runs again. If drawing throws, the error is reported and the
 * child is drawn by the base renderer with no clip.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Media;
using Android.Net;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DriverNavigationApp;
using driverNavigationApp.Android.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AButton = Android.Widget.Button;

[assembly: ExportRenderer(typeof(Xamarin.Forms.Button), typeof(customButtonRenderer))]

namespace driverNavigationApp.Android.Renderer
{
	public class customButtonRenderer : Xamarin.Forms.Platform.Android.ButtonRenderer
	{
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Invalidate schedules a new draw pass, which goes back through DrawChild below.
            if (e.PropertyName == Xamarin.Forms.Button.BorderColorProperty.PropertyName)
                Invalidate();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            // OldElement is null only on the first attach, so the layer type is set once per
            // native view.
            if (e.OldElement == null)
            {
                if ((int)global::Android.OS.Build.VERSION.SdkInt < 21)
                    SetLayerType(LayerType.Software, null);
            }
        }


		protected override bool DrawChild(Canvas canvas, global::Android.Views.View child, long drawingTime)
		{
			try{

				// The radius comes from the smaller side, less half the stroke width, and the
				// circle uses 10 less again. For a 200 x 120 button, 120 / 2 = 60, minus 5 is 55,
				// so the circle radius is 45.
				int radius = (Math.Min(Width, Height) / 2);
				int strokeWidth = 10;
				radius -= strokeWidth / 2;
		     		global::Android.Graphics.Path path = new global::Android.Graphics.Path();
					path.AddCircle(canvas.Width / 2, canvas.Height / 2, radius - 10, global::Android.Graphics.Path.Direction.Ccw);
					// Save and Restore limit the clip to the child drawing. Without Restore, the
					// ring drawn below would also be clipped to the circle, which would cut off
					// the outer half of its stroke.
					canvas.Save();
					canvas.ClipPath(path);
					var result = base.DrawChild(canvas, child, drawingTime);
					canvas.Restore();

					path.Dispose();
				   	path = new global::Android.Graphics.Path();
					path.AddCircle(canvas.Width / 2, canvas.Height / 2, radius - 10, global::Android.Graphics.Path.Direction.Ccw);
					var paint = new global::Android.Graphics.Paint();
					paint.AntiAlias = true;
					// The 5-pixel stroke is centered on the same circle used for the clip, so it
					// covers the clipped edge.
					paint.StrokeWidth = 5;
					paint.SetStyle(global::Android.Graphics.Paint.Style.Stroke);

					paint.Color = global::Android.Graphics.Color.White;
					canvas.DrawPath(path, paint);
					paint.Dispose();
            		path.Dispose();
					return result;
			}
			catch(Exception ex)
			{
				Xamarin.Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string>
            	{
                	{ "FileName", "CustomeButtonRenderer.cs" },
                	{ "Where", "DrawChild" },
                	{ "Issue", ex.Message },
                	{ "Source", ex.Source }
            	}, Xamarin.Insights.Severity.Warning);

            	System.Console.WriteLine("Unable to create circle image: " + ex);
			}
			// This line is reached only after an exception, and it draws the child with no clip or
			// ring.
			return base.DrawChild(canvas, child, drawingTime);
		}
	}
}
