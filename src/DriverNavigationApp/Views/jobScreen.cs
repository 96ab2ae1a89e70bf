/*
 * Builds a page holding the map and, for each stored job, a label and On site and POB buttons, and
 * keeps that job's data, buttons and jobActions in three static lists. One static subscription to
 * propertyChangeNotificatior sends every notification to the most recently constructed screen.
 * ScreenUpdate rebuilds the page on the main thread. An arrival or departure sets an App flag and
 * opens a custom dialog naming the job whose region number was given.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using DriverNavigationApp.ViewModels;
using Xamarin.Forms;

namespace DriverNavigationApp.Views
{
    /// <summary>
    /// The map and, for each stored job, its On site and POB buttons. It reloads when asked
    /// through propertyChangeNotificatior.ScreenUpdate and starts the auto-detection countdowns
    /// when the location service reports an arrival or a departure.
    /// </summary>
    public class jobScreen : ContentPage
    {
        /// <summary>
        /// Each rebuild fills these three lists in one order, so entry i of each belongs to the
        /// same job, and jobText looks regions up in JobList.
        /// </summary>
        public static List<jobDetails> JobList = new List<jobDetails>();
        public static List<timeBasedColoringButton> timeColorButtonList = new List<timeBasedColoringButton>();
        public static List<jobActions> ActionList = new List<jobActions>();
        /// <summary>The screen that the notifications act on: the last one made.</summary>
        static jobScreen shown;

        /// <summary>
        /// A static constructor runs once per type, so the handler is attached once however many
        /// screens are built, and nothing ever detaches it.
        /// </summary>
        static jobScreen()
        {
            propertyChangeNotificatior.staticPropertyChanged += notificatorChanged;
        }

        public jobScreen()
        {
            Title = "Jobs";
            // Set before loadJobs, so a newer screen takes over all notifications from any earlier
            // one.
            shown = this;
            loadJobs();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.ActivePage = "Job screen";
        }

        /// <summary>
        /// The lists are built locally and assigned only at the end, so the static lists are
        /// swapped whole rather than cleared and refilled. With no jobs, only the map remains.
        /// </summary>
        void loadJobs()
        {
            List<jobDetails> jobs = App.Database.GetJobsList();
            List<timeBasedColoringButton> buttons = new List<timeBasedColoringButton>();
            List<jobActions> actions = new List<jobActions>();
            StackLayout layout = new StackLayout();
            layout.Children.Add(new MyMap { HeightRequest = App.screenHeigh / 2 });
            foreach (jobDetails job in jobs)
            {
                // Each job gets its own jobActions, and the button lambdas capture this
                // per-iteration local, so a tap sends for its own job with an empty suffix.
                jobActions action = new jobActions(job);
                Button onSite = new Button { Text = "On site" };
                Button pob = new Button { Text = "POB" };
                onSite.Clicked += (sender, e) => action._onSiteClicked("");
                pob.Clicked += (sender, e) => action._POBClicked("");
                layout.Children.Add(new Label { Text = job.infoJobTime + " " + job.infoToDisplay });
                layout.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { onSite, pob } });
                buttons.Add(new timeBasedColoringButton { _buttonOnSite = onSite, _buttonPOB = pob });
                actions.Add(action);
            }
            JobList = jobs;
            timeColorButtonList = buttons;
            ActionList = actions;
            Content = layout;
        }

        /// <summary>
        /// Runs on whichever thread sets the property. Only the reload is marshalled to the main
        /// thread, while the dialogs are requested directly. Nothing is done until a screen exists.
        /// </summary>
        static void notificatorChanged(object sender, PropertyChangedEventArgs e)
        {
            if (shown == null)
            {
                return;
            }
            if (e.PropertyName == "ScreenUpdate")
            {
                DependencyService.Get<IReadFiles>().addRecord("jobScreen.cs¦Reloading jobs");
                Device.BeginInvokeOnMainThread(shown.loadJobs);
            }
            else if (e.PropertyName == "currentPointRegionArriving")
            {
                App.onSitelAutoDetect = true;
                DependencyService.Get<ICustomDialog>().ProcessJobRequest("Tap to cancel", null, null, "Arrived Auto-Initiated", jobText(propertyChangeNotificatior.currentPointRegionArriving), 0, true, 15000, 0, true);
            }
            else if (e.PropertyName == "currentPointRegionDeparting")
            {
                App.POBAutodetected = true;
                DependencyService.Get<ICustomDialog>().ProcessJobRequest("Tap to cancel", null, null, "POB Auto-initiated", jobText(propertyChangeNotificatior.currentPointRegionDeparting), 0, true, 15000, 0, true);
            }
        }

        /// <summary>
        /// Regions are 1-based. With three jobs, region 3 gives JobList[2], while region 0 or 4
        /// gives "".
        /// </summary>
        static string jobText(int region)
        {
            return region >= 1 && region <= JobList.Count ? JobList[region - 1].infoToDisplay : "";
        }
    }
}
