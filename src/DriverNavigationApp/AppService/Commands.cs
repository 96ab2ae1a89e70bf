using DriverNavigationApp.Models;

namespace DriverNavigationApp.AppService
{
    public class Commands
    {
        public SendHttpRequest httpRequest = new SendHttpRequest();

        /// <summary>A message from this driver, filled from the login in use and the push token.</summary>
        public Message getMessageDetails()
        {
            Message message = new Message();
            if (App.appSettings != null)
            {
                message.UniqueCode = App.appSettings.UniqueCode;
                message.DataPin = App.appSettings.DataPin;
            }
            message.Token = App.PushToken;
            message.sender = "driver";
            return message;
        }
    }
}
