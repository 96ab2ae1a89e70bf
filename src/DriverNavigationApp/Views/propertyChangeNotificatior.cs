using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DriverNavigationApp.Views
{
    /// <summary>
    /// Static values that the platform sets and the job screen listens to through
    /// staticPropertyChanged, and one coordinate that a single location request fills in.
    /// </summary>
    public class propertyChangeNotificatior : INotifyPropertyChanged
    {
        private static int _screenUpdate;
        private static int _currentPointRegionArriving;
        private static int _currentPointRegionDeparting;
        private string _myCoordinates;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The empty starting delegate keeps this event non-null with no subscribers.
        /// </summary>
        public static event PropertyChangedEventHandler staticPropertyChanged = delegate { };

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        static void OnStaticPropertyChanged(string propertyName)
        {
            staticPropertyChanged(typeof(propertyChangeNotificatior), new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Every set asks the job screen to reload.</summary>
        public static int ScreenUpdate
        {
            get { return _screenUpdate; }
            set
            {
                _screenUpdate = value;
                OnStaticPropertyChanged("ScreenUpdate");
            }
        }

        /// <summary>The region of the point just arrived at; every set reports an arrival.</summary>
        public static int currentPointRegionArriving
        {
            get { return _currentPointRegionArriving; }
            set
            {
                _currentPointRegionArriving = value;
                OnStaticPropertyChanged("currentPointRegionArriving");
            }
        }

        /// <summary>The region of the point just left; every set reports a departure.</summary>
        public static int currentPointRegionDeparting
        {
            get { return _currentPointRegionDeparting; }
            set
            {
                _currentPointRegionDeparting = value;
                OnStaticPropertyChanged("currentPointRegionDeparting");
            }
        }

        /// <summary>"lat,lng" of the last single fix.</summary>
        public string myCoordinates
        {
            get { return _myCoordinates; }
            set
            {
                if (_myCoordinates != value)
                {
                    _myCoordinates = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
