/*
 * Keeps one shared route polyline in a static property and raises a static event whenever a
 * different value is assigned; the instance PropertyChanged event is separate and the route setter
 * does not raise it.
 */
using Android.Gms.Maps.Model;
using DriverNavigationApp.Views;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace driverNavigationApp.Android.Services
{
    public class mapChangeNotificatior : INotifyPropertyChanged
    {
        private static PolylineOptions _routeLine;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        static void OnRegionPropertyChanged(string propertyName)
        {
            // Sender is the jobScreen type rather than an instance, since the property is static.
            regionProprtyChanged(typeof(jobScreen), new PropertyChangedEventArgs(propertyName));
        }

        public static PolylineOptions routeLine {
            get {
                return _routeLine;
            }
            set {
                // Reference comparison, so assigning the same object again raises nothing.
                if (_routeLine!= value)
                {
                    _routeLine = value;
                    OnRegionPropertyChanged("routeLine");
                }
            }
        }
        /// <summary>
        /// The empty default handler lets the event be invoked with no subscribers.
        /// </summary>
        public static event PropertyChangedEventHandler regionProprtyChanged = delegate { };

    }
}
