using System;
using Android.App;
using Android.Content;
using Android.Widget;

namespace driverNavigationApp.Droid.Renderer
{
    /// <summary>
    /// A time picker whose minute moves in 15-minute steps: a chosen minute is snapped down to
    /// its step, so 14:37 reaches the callback as 14:30.
    /// </summary>
    public class TimePickerDialogIntervals : TimePickerDialog
    {
        public const int TimePickerInterval = 15;

        public TimePickerDialogIntervals(Context context, EventHandler<TimePickerDialog.TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView)
            : base(context, callBack, hourOfDay, minute / TimePickerInterval * TimePickerInterval, is24HourView)
        {
        }

        public override void OnTimeChanged(TimePicker view, int hourOfDay, int minute)
        {
            base.OnTimeChanged(view, hourOfDay, minute / TimePickerInterval * TimePickerInterval);
        }
    }
}
