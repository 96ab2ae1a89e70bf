/*
 * Replaces the native view of every Xamarin.Forms TimePicker with a read-only EditText that shows
 * the time as HH:mm. Clicking the text opens a TimePickerDialogIntervals in 24-hour mode. When the
 * user picks a time, UpdateDuration writes it back to the Forms element and to the text.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.TimePicker), typeof(driverNavigationApp.Droid.Renderer.payCustomTimePicker))]

namespace driverNavigationApp.Droid.Renderer
{
    public class payCustomTimePicker : Xamarin.Forms.Platform.Android.TimePickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            base.OnElementChanged(e);

            TimePickerDialogIntervals timePickerDlg = new TimePickerDialogIntervals(this.Context, UpdateDuration, Element.Time.Hours, Element.Time.Minutes, true);
            EditText txt = new EditText(this.Context);
            // With focus turned off, the EditText cannot take typed input, so the time can only
            // change through the dialog.
            txt.Focusable = false;
            txt.FocusableInTouchMode = false;
            txt.Clickable = false;
            txt.Click += (sender, ea) =>
            {
                timePickerDlg.Show();
            };

            // The "00" format pads to two digits, so 9 hours and 5 minutes shows as "09:05".
            txt.Text = Element.Time.Hours.ToString("00") + ":" + Element.Time.Minutes.ToString("00");

            SetNativeControl(txt);
        }

        private void UpdateDuration(object sender, global::Android.App.TimePickerDialog.TimeSetEventArgs e)
        {
            // Seconds are always reset to zero, and the shown text is rebuilt from the element
            // with the same format used at creation.
            Element.Time = new TimeSpan(e.HourOfDay, e.Minute, 0);
            Control.Text = Element.Time.Hours.ToString("00") + ":" + Element.Time.Minutes.ToString("00");
        }
    }
}
