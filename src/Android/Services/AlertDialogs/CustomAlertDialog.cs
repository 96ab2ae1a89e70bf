/*
 * Android implementation of ICustomAlertDialog, registered with DependencyService, that shows a
 * modal dialog inflated from a layout and returns a Task<bool> that a button click completes. Each
 * overload builds the dialog, fills its text views and stores it in CurrentDialog. It then posts
 * showing the dialog and wiring the click handler to the main thread, so the task is returned
 * before the dialog is visible. A click closes the dialog through DismissCurrent, which hides and
 * dismisses it and clears CurrentDialog on the UI thread. Only one dialog is tracked, so a new
 * call replaces CurrentDialog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using driverNavigationApp.Android.Services.AlertDialogs;
using DriverNavigationApp;
using AndroidApp = Android.App.Application;
using DriverNavigationApp.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(CustomAlertDialog))]

namespace driverNavigationApp.Android.Services.AlertDialogs
{
	public class CustomAlertDialog : ICustomAlertDialog
    {
		//Class Global Variable
		public Dialog CurrentDialog { get; set; }
		public static IWindowManager windowManager { get; set; }

        public CustomAlertDialog()
		{
		}

		//Menu Page

        public Task<bool> getMenuAlertDialog(string header, string body, string Accept)
        {
			// If building the dialog fails, the error is logged and the task fails with it.
			var tcs = new TaskCompletionSource<bool>();
			try{
				// The dialog is created on Forms.Context, so the Forms activity must exist when
				// this runs.
				CurrentDialog = new Dialog(Forms.Context, Resource.Style.Theme_Dialog_Alert);
                global::Android.Views.View content = ((LayoutInflater)Forms.Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.dialogmenualert, null);
                TextView header_TextBox = content.FindViewById<TextView>(Resource.Id.messageHeader_TextBox);
                TextView body_TextBox = content.FindViewById<TextView>(Resource.Id.message_TextBox);
                global::Android.Widget.Button AcceptButton = content.FindViewById<global::Android.Widget.Button>(Resource.Id.button1);


				header_TextBox.Text = header;
				body_TextBox.Text = body;
				AcceptButton.Text = Accept;
                CurrentDialog.SetContentView(content);
				// With cancel and outside-touch disabled, the button is the only way to close the
				// dialog. Otherwise the back key could close it and leave the task pending
				// forever.
				CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);

                // Everything in this block runs later on the main thread. An exception thrown here
                // isn't caught by the catch below, and the task then stays pending.
                Device.BeginInvokeOnMainThread(() =>
                {
				    EventHandler eventHandler = null;
				    eventHandler = (sender, e) =>
				    {
                       DismissCurrent(Forms.Context);
				       // Unlike SetResult, TrySetResult doesn't throw if a second click lands
				       // before the dialog is gone.
				       tcs.TrySetResult(true); 
				    };
				    AcceptButton.Click += eventHandler;
				    CurrentDialog.Show();
                });
			} catch (Exception ex)
            {
                DependencyService.Get<IReadFiles>().addRecord("Menu Alert Ex: " + ex.Message);
                DependencyService.Get<IReadFiles>().addRecord("Menu Alert Ex: " + ex.StackTrace);
                DependencyService.Get<IReadFiles>().addRecord("Menu Alert Ex: " + ex.Source);
                DependencyService.Get<IReadFiles>().addRecord("Menu Alert Ex: " + ex.InnerException);
                Xamarin.Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string>
                {
                    { "FileName", "entryDialogAlert.cs" },
                    { "Where", "Menu side bar for messages" },
                    { "Issue", ex.Message }
                }, Xamarin.Insights.Severity.Warning);
                // Faulting the task makes an awaiting caller get this exception rethrown.
                tcs.TrySetException(ex);
			}
			return tcs.Task;
        }

        //Menu Page
        public Task<bool> getMenuAlertDialog(string header, string body, string Accept, string Decline)
        {
            // In this two-button variant, the task result is true for the accept button and false
            // for the decline button.
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                CurrentDialog = new Dialog(Forms.Context, Resource.Style.Theme_Dialog_Alert);
                global::Android.Views.View content = ((LayoutInflater)Forms.Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.dialogmenualert2, null);
                TextView header_TextBox = content.FindViewById<TextView>(Resource.Id.messageHeader_TextBox);
                TextView body_TextBox = content.FindViewById<TextView>(Resource.Id.message_TextBox);
                global::Android.Widget.Button AcceptButton = content.FindViewById<global::Android.Widget.Button>(Resource.Id.button1);
                global::Android.Widget.Button DeclineButton = content.FindViewById<global::Android.Widget.Button>(Resource.Id.buttonDecline);


                header_TextBox.Text = header;
                body_TextBox.Text = body;
                AcceptButton.Text = Accept;
                DeclineButton.Text = Decline;
                CurrentDialog.SetContentView(content);
                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);

                Device.BeginInvokeOnMainThread(() =>
                {
                    EventHandler eventHandler = null;
                    eventHandler = (sender, e) =>
                    {

                        // One handler serves both buttons, and sender tells which one was clicked.
                        if (sender.Equals(AcceptButton))
                        {
                            tcs.TrySetResult(true);

                        }
                        else
                        {
                            tcs.TrySetResult(false);

                        }
                        // Here the result is set before the dialog is dismissed, the reverse of
                        // the one-button overload.
                        DismissCurrent(Forms.Context);
                    };

                    AcceptButton.Click += eventHandler;
                    DeclineButton.Click += eventHandler;
                    CurrentDialog.Show();

                });
            }
            catch (Exception ex)
            {
                DependencyService.Get<IReadFiles>().addRecord("Menu Alert Ex: " + ex.Message);
                DependencyService.Get<IReadFiles>().addRecord("Menu Alert Ex: " + ex.StackTrace);
                DependencyService.Get<IReadFiles>().addRecord("Menu Alert Ex: " + ex.Source);
                DependencyService.Get<IReadFiles>().addRecord("Menu Alert Ex: " + ex.InnerException);
                Xamarin.Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string>
                {
                    { "FileName", "entryDialogAlert.cs" },
                    { "Where", "Menu side bar for messages" },
                    { "Issue", ex.Message }
                }, Xamarin.Insights.Severity.Warning);
                tcs.TrySetException(ex);
            }
            return tcs.Task;
        }



        /// <summary>
        /// Runs the hide, the dismiss and the clearing of CurrentDialog on the UI thread. It tries,
        /// in turn, the application's SynchronizationContext, the activity behind the dialog's
        /// window, and finally the passed context if it is an Activity. If none of these applies,
        /// the dialog stays open. With CurrentDialog already null, nothing happens.
        /// </summary>
        private void DismissCurrent(Context context = null)
		{
			if (CurrentDialog != null)
			{
				System.Action actionDismiss = () =>
				{
	                CurrentDialog.Hide();
					CurrentDialog.Dismiss();
					// Clearing the field makes a repeat call a no-op.
					CurrentDialog = null;
	            };

				if (AndroidApp.SynchronizationContext != null)
				{
					// Send runs the action and waits for it to finish before returning.
					AndroidApp.SynchronizationContext.Send(state => actionDismiss(), null);
					return;
				}
				if (CurrentDialog !=  null && CurrentDialog.Window !=  null && CurrentDialog.Window.Context != null) {
					// A window context that isn't an Activity falls through to the context
					// parameter.
					var activity = CurrentDialog.Window.Context as Activity;
					if (activity !=null) 
					{
						activity.RunOnUiThread(actionDismiss);
						return;
					}
	            }
				if (context !=null) {
					var activity = context as Activity;
					if (activity !=null)
					{
						activity.RunOnUiThread(actionDismiss);
					}
				}
			}
		}
    }
}
