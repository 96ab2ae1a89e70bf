/*
 * Shows AndHUD overlays on the Forms context and runs the countdowns behind timed dialogs. Both
 * timed entry points set the HUD timer first. They then hand a redraw action to a background task,
 * which calls that action on each pass, sleeps between passes, plays ticks through the
 * MainActivity players and updates the HUD timer at fixed points. The instance field
 * continueProcess links the HUD cancel actions to these loops. A cancel sets it to false, and the
 * loop stops. The task then dismisses the HUD, runs the timeout or accept path, and sets the flag
 * back to true.
 */
using System;
using DriverNavigationApp.Interfaces;
using Xamarin.Forms;
using AndroidHUD;
using Java.Lang;
using Android.Content;
using Android.Widget;
using DriverNavigationApp.AppService.languageResourses;
using DriverNavigationApp.Models;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using driverNavigationApp.Android;


[assembly: Dependency(typeof(driverNavigationApp.Droid.Services.showCustomDialog))]
namespace driverNavigationApp.Droid.Services
{
    public class showCustomDialog:ICustomDialog
    {
        public static bool dialogShown;
        /// <summary>
        /// The cancel lambdas and the countdown tasks share this flag. It must be true when a
        /// countdown starts, and each countdown sets it back to true when it ends.
        /// </summary>
        public bool continueProcess = true;

        public void Show()
        {
            // Shows the processing text from the resources and closes it after a fixed five
            // seconds.
            AndHUD.Shared.Show(Forms.Context, AppResources.custDialogProcessing, "", -1, MaskType.Custom, TimeSpan.FromSeconds(5));
        }

        public void StoreUpdateAlert(bool r, string t)
        {
        }

        public void Show(string message)
        {
           // No timeout is passed, so this overlay depends on a later Dismiss call to go away.
           AndHUD.Shared.Show(Forms.Context, message, "", -1, MaskType.Clear);
        }
        public void Process(string message)
        {
     
        }

        public void Show(string message, double time)
        {
            // The time is read as milliseconds.
            AndHUD.Shared.Show(Forms.Context, message, "", -1, MaskType.Clear, TimeSpan.FromMilliseconds(time));
        }
        public void Show(string message, string header, Action cancelCallback)
        {
            AndHUD.Shared.Show(Forms.Context, message, header, -1, MaskType.Clear, null, null, true, cancelCallback);
        }
        public void Show(string message, Action cancelCallback, Action finishedTimeout,string header, float progress, bool showTimer, int timeoutMS, float ProgressRingStrokeLenth, bool soundON)
        {
            // Gives the HUD timer the full timeout before the first frame; the countdown task
            // lowers it as it goes.
            AndHUD.Shared.setTimer(timeoutMS);
            // With no Forms context, nothing is shown and neither cancelCallback nor
            // finishedTimeout ever runs.
            if (Forms.Context != null)
            {
                // Cancelling the HUD dismisses it, clears continueProcess and calls cancelCallback,
                // so the loop stops early and finishedTimeout is not called.
                ShowProgressDemo((_Progress) =>
                             AndHUD.Shared.Show(Forms.Context, message, header, _Progress, MaskType.Custom, TimeSpan.FromMilliseconds(timeoutMS),
                                                  () =>
                                                  {
                                                      AndHUD.Shared.Dismiss(Forms.Context);
                                                      continueProcess = false;
                                                      cancelCallback?.Invoke();
                                                  }),
                             finishedTimeout, soundON, timeoutMS);
            }
        }
        /// <summary>
        /// The cancel action here only dismisses the HUD and clears continueProcess. Whether a
        /// cancel means accept or refuse is decided later, in jobReceivedShowProcess, from the time
        /// left.
        /// </summary>
        public void ProcessJobRequest(string cancelMessage, Action AcceptCallback, Action finishedTimeout, string header,string body, float progress, bool showTimer, int timeoutMS, float ProgressRingStrokeLenth,bool soundOn)
        {
            AndHUD.Shared.setTimer(timeoutMS);
            if (Forms.Context != null)
            {
                jobReceivedShowProcess((_Progress) =>
                             AndHUD.Shared.ShowJobReceived(Forms.Context, cancelMessage, header, body, _Progress, MaskType.Custom, TimeSpan.FromMilliseconds(timeoutMS),
                                                  () =>
                                                  {
                                                AndHUD.Shared.Dismiss(Forms.Context);
                                                        continueProcess = false;
                                                  }),
                             AcceptCallback, finishedTimeout, soundOn, header);
            }
        }
        /// <summary>
        /// The error overlay stays for two seconds; the success overlay below stays for one.
        /// </summary>
        public void Failier(string message)
        {
            AndHUD.Shared.ShowErrorWithStatus(Forms.Context, message, MaskType.Custom, TimeSpan.FromSeconds(2), null);
        }

        public void Success(string message)
        {
            AndHUD.Shared.ShowSuccessWithStatus(Forms.Context, message, MaskType.Custom, TimeSpan.FromSeconds(1), null);

        }

        public void imageCustomDialog(string Title, string message, string imageName, string cxlText, Action cxlCallback)
        {
         
        }
        public void ImageDialog(string message, string mesa)
        {
     
        }
        public void Dismiss()
        {
            try
            {
                // The call can throw when no dialog is current; the exception is written to the
                // console and ignored.
                AndHUD.Shared.CurrentDialog.Dismiss();
            }
            catch(System.Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        public void ShowProgressDemo(Action<int> action, Action finishedTimeout, bool soundON, int timeOut)
        {
    
            System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        var progress = 0;
                        int startTimeout = timeOut;
                        // incr is the number of milliseconds per progress point, found by integer
                        // division, and chunk is the number of points covered by each pass. For
                        // 3000, incr is 30 and chunk is 3, so each pass sleeps 90 ms and adds 3
                        // points. Progress runs 0, 3, ..., 99, which is 34 passes.
                        int incr = timeOut / 100;
                        int chunk = 2;
                        if(timeOut == 3000)
                        {
                            chunk = 3;
                        }
                        if(timeOut == 2000)
                        {
                            chunk = 5;
                        }
                        while (progress <= 100 && continueProcess)
                        {  
                            action(progress);    
                            System.Threading.Thread.Sleep(incr * chunk);
                            timeOut = timeOut - (incr * chunk);
                            progress = progress + chunk;
                            if (progress == 33 || progress == 66)
                            {
                                System.Console.WriteLine(timeOut.ToString());
                                
                            }
                            // For 3000, timeOut after each pass is 2910, 2820, and so on. It hits
                            // 2010 after pass 11 and 1020 after pass 22, and it never hits a
                            // multiple of 1000, so the timer updates and ticks twice. For 2000,
                            // with 100 ms steps, it hits 1000 and 0.
                            if (timeOut == 2010 || timeOut == 1020 || (timeOut % 1000 == 0) || timeOut == (startTimeout - 1000) )
                            {
                                AndHUD.Shared.setTimer(timeOut);
                                // The sound starts on its own task, away from the countdown
                                // thread.
                                System.Threading.Tasks.Task.Factory.StartNew(() => {

                                    if (soundON)
                                    {
                                        MainActivity._tickPlayer.Start();
                                    }
                                });
                            }
                        }
                        //hide recieved modals
                        AndHUD.Shared.Dismiss(Forms.Context);
                        if (continueProcess)  //it wasnt clicked and no timers overlap "Race condition"
                        {
                            Device.BeginInvokeOnMainThread(() => finishedTimeout());
                        }
                        continueProcess = true;
                    });
            
        }
        public string GetKeyboard()
        {
            return "keyboard";

        }
        public void jobReceivedShowProcess(Action<int> action, Action AcceptJob, Action refuseJob, bool soundOn, string header)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
       
                // This lock makes a countdown wait while any other code holds jobProcessLock, so
                // only one such countdown runs at a time.
                lock (DriverNavigationApp.AppService.DecodeMessage.jobProcessLock)
                {
                int timeLeft = DriverNavigationApp.App.SecondsToShow;
                    int timeout = 200;
                    int ticktime = 1000;
                    // The two auto-initiated headers use a fixed 15000 countdown in 150 ms steps.
                    // Every other header counts down from App.SecondsToShow in 200 ms steps.
                    if (header.Equals("Arrived Auto-Initiated") || header.Equals("POB Auto-initiated"))
                    {
                        timeLeft = 15000;
                        timeout = 150;
                        ticktime = 1050;
                    }
                    var progress = DriverNavigationApp.App.counterProgress;

                    while (timeLeft >= 0 && continueProcess)
                    {

                        action(progress);
                        // The check runs before timeLeft is lowered. For the auto case, 15000
                        // minus 150 times k is a multiple of 1050 first at 14700, then every
                        // seventh pass down to 0. For 10000 in the default case, it fires at
                        // 10000, 9000 and so on down to 0, eleven times.
                        if ((timeLeft % ticktime == 0))
                        {
                            if (header.Equals("Arrived Auto-Initiated") || header.Equals("POB Auto-initiated"))
                            {
                                MainActivity._tickPlayer.Start();
                            }
                            else
                            {
                                MainActivity._newJobF.Start();
                            }

                            AndHUD.Shared.setTimer(timeLeft);
                        }
                        using System.Threading.ManualResetEvent _pauseEvent = new System.Threading.ManualResetEvent(false);

                        _pauseEvent.WaitOne(timeout);
                        timeLeft -= timeout;

                        // Progress starts from App.counterProgress and moves up one per pass,
                        // whatever the step length.
                        progress++;
                    }
                    AndHUD.Shared.Dismiss(Forms.Context);
                    // The loop exits with timeLeft below zero when it runs out. Then arrival or pickup is
                    // auto-confirmed through the first ActionList entry, or the offer is refused.
                    // A cancel with timeLeft above zero only logs the auto case, or accepts the offer.
                    if (timeLeft <= 0)
                    {
                        if (header.Equals("Arrived Auto-Initiated"))
                        {
                            DependencyService.Get<IReadFiles>().addRecord("AutoAcceptCounter.cs¦ "+AppResources.asteriscTime);
                            DependencyService.Get<IReadFiles>().addRecord("AutoAcceptCounter.cs¦ "+ AppResources.onSiteAUTOClicked);
                            DependencyService.Get<IReadFiles>().addRecord("AutoAcceptCounter.cs¦ "+AppResources.asteriscTime);
                            DriverNavigationApp.Views.jobScreen.ActionList[0]._onSiteClicked.Invoke("-AUTO");
                        }
                        else if (header.Equals("POB Auto-initiated"))
                        {
                            DependencyService.Get<IReadFiles>().addRecord("AutoAcceptCounter.cs¦ " +AppResources.asteriscTime);
                            DependencyService.Get<IReadFiles>().addRecord("AutoAcceptCounter.cs¦ " +AppResources.pobAUTOClicked);
                            DependencyService.Get<IReadFiles>().addRecord("AutoAcceptCounter.cs¦ " +AppResources.asteriscTime);
                            DriverNavigationApp.Views.jobScreen.ActionList[0]._POBClicked.Invoke("-AUTO");
                        }
                        else
                        {
                            refuseJob();
                        }
                    }
                    else if (header.Equals("Arrived Auto-Initiated"))
                    {
                    DependencyService.Get<IReadFiles>().addRecord("AutoAcceptCounter.cs¦ Arrived Auto-Initiated COUNTER WAS CANCELLED");
                    }
                    else if (header.Equals("POB Auto-initiated"))
                    {
                        DependencyService.Get<IReadFiles>().addRecord("AutoAcceptCounter.cs¦ POB Auto-initiated COUNTER WAS CANCELLED");
                    }
                    else
                    {
                        AcceptJob();
                    }
                    // Both shared values are reset so the next countdown starts from progress 0
                    // with cancelling allowed again.
                    DriverNavigationApp.App.counterProgress = 0;
                    continueProcess = true;
                    

            }
            });
           
        }

    }      

} 
