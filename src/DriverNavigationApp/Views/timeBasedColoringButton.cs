using Xamarin.Forms;

namespace DriverNavigationApp.Views
{
    /// <summary>The action buttons of one job, coloured by the time left to it.</summary>
    public class timeBasedColoringButton
    {
        public Button _buttonArrived;
        public Button _buttonDeparted;
        public Button _buttonJobFinished;
        public Button _buttonOnSite;
        public Button _buttonPOB;
    }
}
