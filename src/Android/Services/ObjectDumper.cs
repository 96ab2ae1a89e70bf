using System.Linq;

namespace driverNavigationApp.Android.Services
{
    /// <summary>
    /// Writes one object to the log: a new database-table line, then its public properties as
    /// name=value separated by "¦".
    /// </summary>
    public static class ObjectDumper
    {
        public static void Write(object element)
        {
            Log writeLog = new Log();
            writeLog.WriteLine();
            writeLog.Write(string.Join("¦", element.GetType().GetProperties().Select(p => p.Name + "=" + p.GetValue(element, null))));
        }
    }
}
