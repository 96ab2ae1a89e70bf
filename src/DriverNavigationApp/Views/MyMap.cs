using Xamarin.Forms.Maps;

namespace DriverNavigationApp.Views
{
    /// <summary>The job map; MapRendererDroid draws its markers and route.</summary>
    public class MyMap : Map
    {
    }
}
