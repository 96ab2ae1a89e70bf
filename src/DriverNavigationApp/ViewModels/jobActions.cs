using System;
using DriverNavigationApp.AppService;
using DriverNavigationApp.Interfaces;
using DriverNavigationApp.Models;
using Xamarin.Forms;

namespace DriverNavigationApp.ViewModels
{
    /// <summary>
    /// What the On site and POB buttons of one job do. The suffix is "" for a tap and "-AUTO"
    /// when an auto-detection countdown runs out.
    /// </summary>
    public class jobActions
    {
        public Action<string> _onSiteClicked;
        public Action<string> _POBClicked;

        public jobActions(jobDetails job)
        {
            _onSiteClicked = suffix => send("ONSITE" + suffix, job);
            _POBClicked = suffix => send("POB" + suffix, job);
        }

        void send(string data, jobDetails job)
        {
            DependencyService.Get<IReadFiles>().addRecord("jobActions.cs¦" + data + " for " + job.infoToDisplay);
            Commands Cmd = new Commands();
            Message syncMessage = Cmd.getMessageDetails();
            syncMessage.data = data;
            Cmd.httpRequest.sendMessage(syncMessage);
            job.onSite = true;
            App.Database.SavejobDetails(job);
        }
    }
}
