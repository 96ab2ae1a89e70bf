using System.Globalization;
using System.Resources;

namespace DriverNavigationApp.AppService.languageResourses
{
    /// <summary>The strings of AppResources.resx.</summary>
    public class AppResources
    {
        static ResourceManager resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("DriverNavigationApp.AppService.languageResourses.AppResources", typeof(AppResources).Assembly);
                }
                return resourceManager;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string custDialogProcessing
        {
            get { return ResourceManager.GetString("custDialogProcessing", Culture); }
        }

        public static string asteriscTime
        {
            get { return ResourceManager.GetString("asteriscTime", Culture); }
        }

        public static string onSiteAUTOClicked
        {
            get { return ResourceManager.GetString("onSiteAUTOClicked", Culture); }
        }

        public static string pobAUTOClicked
        {
            get { return ResourceManager.GetString("pobAUTOClicked", Culture); }
        }

        public static string mapPoint
        {
            get { return ResourceManager.GetString("mapPoint", Culture); }
        }

        public static string mapStart
        {
            get { return ResourceManager.GetString("mapStart", Culture); }
        }

        public static string mapFinish
        {
            get { return ResourceManager.GetString("mapFinish", Culture); }
        }

        public static string locNotif_JobStrats
        {
            get { return ResourceManager.GetString("locNotif_JobStrats", Culture); }
        }
    }
}
