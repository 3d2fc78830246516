/*
 * Builds a start page that wraps the alarm systems list in a navigation page, then routes app-wide
 * MessagingCenter messages to UI actions. These actions swap the main page, push modal pages, show
 * alerts, show a cancellable connecting dialog and show error toasts. The section message does not
 * replace the page itself: it sends a page-swap message back through MessagingCenter, and the swap
 * handler does the replacement. The progress dialog field is the only state kept between messages.
 */
using System;

using Xamarin.Forms;
using MagnuM.Core;
using Acr.UserDialogs;
using Plugin.Toasts;

namespace MagnuM
{
	public class App : Application
	{
		/// <summary>
		/// Holds the open connecting dialog, or null when none is shown; the waiting-animation
		/// handler checks it to avoid stacking dialogs and clears it after hiding.
		/// </summary>
		IProgressDialog _currentProgressDialog;

		public App ()
		{
			// The root page of your application
			MainPage = GetStartPage();

			MessagingCenter.Subscribe<Object, ChangeMainPageMessage> (this, ChangeMainPageMessage.Name, (sender, mess) => {
				MainPage = mess.Parameter;
			});

			MessagingCenter.Subscribe<Object, GoToAppSectionMessage> (this, GoToAppSectionMessage.Name, (sender, mess) => {
				// Only the systems list section is handled; messages for other sections are
				// ignored.
				if(mess.Parameter == AppSection.AlarmSystemsList){
					// Send message for integration source page with main page 
					var layersPage = GetSystemsListPage ();
					MessagingCenter.Send <Object, ChangeMainPageMessage> (this, ChangeMainPageMessage.Name, new ChangeMainPageMessage (layersPage));
				}
			}); 

			MessagingCenter.Subscribe<Object, ShowModalPageMessage> (this, ShowModalPageMessage.Name, (sender, message) => {
				MainPage.Navigation.PushModalAsync(message.Parameter);
			});

			MessagingCenter.Subscribe<Object, AlertPageMessage> (this, AlertPageMessage.Name, (sender, message) => {
				MainPage.DisplayAlert (message.Title, message.BodyMessage, message.CancelBtn);
			});

			MessagingCenter.Subscribe<Object, ChangeWaitingAnimationMessage> (this, ChangeWaitingAnimationMessage.Name, (sender, mess) => {
				if (mess.Parameter) {
					if (_currentProgressDialog != null && _currentProgressDialog.IsShowing) { // Progress dialog is already shown
						return;
					}
					// Cancelling the dialog asks the alarm systems manager to begin disconnecting.
					_currentProgressDialog = UserDialogs.Instance.Loading (AppResources.Connecting, () => {
						var manager = DependencyService.Get<IAlarmSystemsManager> ();
						manager.BeginDisconnect ();
					}, AppResources.CancelBtn, true);
					_currentProgressDialog.Show ();
				} else if (_currentProgressDialog != null) {
					_currentProgressDialog.Hide ();
					_currentProgressDialog = null;
				}
			});

			MessagingCenter.Subscribe<Object, ShowWarningInfoMessage> (this, ShowWarningInfoMessage.Name, async (sender, mess) => {
				var notificator = DependencyService.Get<IToastNotificator>(); 
				await notificator.Notify(ToastNotificationType.Error, mess.Title, mess.Description, TimeSpan.FromSeconds(4));
			});
		}

		protected override void OnStart ()
		{
			// Handle when your app starts

		}

		protected override void OnSleep ()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume ()
		{
			// Handle when your app resumes
		}

		Page GetStartPage(){
			return GetSystemsListPage(); 
		}

		Page GetSystemsListPage(){
			var page = new AlarmSystemsListPage (); 
			var childNavPage = new NavigationPage (page); 
			// The navigation bar is hidden only for the list page, while the wrapper still allows
			// further pages to be pushed.
			NavigationPage.SetHasNavigationBar (page, false);
			return childNavPage; 
		}
	}
}
