/*
 * Shows a modal page where the user signs in to, registers with, or signs out of the navigation
 * account held by the currently connected alarm system. The constructor builds every control once,
 * reads whether a login is already present on the connected system, and calls UpdateUI. UpdateUI
 * shows either the credential entries with login and registration buttons, or a signed-in label
 * with a logout button. Each button handler calls the navigation service, sets isLoged, and calls
 * UpdateUI again; logout also clears and saves the user record. The toolbar button broadcasts
 * "UpdateMap" and then closes the page.
 */
using System;
using Xamarin.Forms;

using Acr.UserDialogs;

using MagnuM.Core;

namespace MagnuM
{
	public class NaviLoginPage : ContentPage
	{
		INaviService m_navi;
		IAlarmSystemsManager m_manager;

		Entry loginEntry;
		Entry passwordEntry;
		Label loginLabel;
		Button btnLogin;
		Button btnLogout;
		Button btnRegistration;
		IStorage m_storage;

		/// <summary>
		/// Chooses which of the two control sets UpdateUI shows; true means the connected system's
		/// UserNavi has a login.
		/// </summary>
		bool isLoged;

		public NaviLoginPage()
		{
			var visualStyleService = DependencyService.Get<IVisualStyleService>();

			m_navi = DependencyService.Get<INaviService>();
			m_storage = DependencyService.Get<IStorage>();
			m_manager = DependencyService.Get<IAlarmSystemsManager>();


			var User = m_storage.LoadValue<UserNavi>(NaviService.NaviUserKey);

			// Captured by Back so that repeated taps on the toolbar button send the message and
			// pop the modal only once; a second PopModalAsync would try to close whatever modal
			// lies beneath.
			bool canceled = false;

			Action Back = async () =>
						  {
							  if (canceled)
								  return;

							  canceled = true;

							  // Sent before the pop so map subscribers can refresh from the login
							  // state this page may have changed.
							  MessagingCenter.Send<object>(this, "UpdateMap");

							  await this.Navigation.PopModalAsync();
						  };


			var toolbarView = new ToolbarView()
			{
				ButtonText = AppResources.ReadyBtn,
				ButtonAction = Back
			};


			var stackLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			loginEntry = new CustomEntry
			{
				Placeholder = AppResources.Name,
				PlaceholderColor = Color.Black,
				HasBorder = false,
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			loginEntry.Behaviors.Add(new FocusedEntryPlaceholderColorBehavior());

			passwordEntry = new CustomEntry
			{
				Placeholder = AppResources.Password,
				PlaceholderColor = Color.Black,
				HasBorder = false,
				IsPassword = true,
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			passwordEntry.Behaviors.Add(new FocusedEntryPlaceholderColorBehavior());

			loginLabel = new Label
			{
				Text = AppResources.NameConected,
				TextColor = Color.Black,
				IsVisible = false,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center 
			};

			btnLogin = new Button
			{
				Text = AppResources.Enter,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			btnLogin.Clicked += (sender, e) => OnLogin();

			btnLogout = new Button
			{
				Text = AppResources.SettingsLogOutBtn,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			btnLogout.Clicked += (sender, e) => OnLogout();

			btnRegistration = new Button
			{
				Text = AppResources.Registration,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			btnRegistration.Clicked += (sender, e) => OnRegistration();

			var stackLogin = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 10,
				Padding = new Thickness(10, 0),
				Children =
				{
					loginEntry,
					passwordEntry,
					loginLabel,
					btnLogin,
					btnRegistration,
					btnLogout
				}
			};

			var mainStack = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 10,
				Children =
				{
					toolbarView,
					stackLogin
				}
			};

            BackgroundColor = visualStyleService.MainBackgroundColor;
            stackLayout.Children.Add(mainStack);
			// Device.OnPlatform takes iOS, Android and WinPhone values in that order, so only iOS
			// gets 20 units of top padding, clearing its status bar.
			Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);
            Content = stackLayout;

			// The starting state comes from the connected system's in-memory UserNavi, not from
			// the entries, which start empty.
			if (String.IsNullOrEmpty(m_manager.ConnectedAlarmSystem.UserNavi.Login))
			{
				isLoged = false;
			}
			else
			{
				isLoged = true;
			}

			UpdateUI();
		}


		async void OnLogin()
		{
			if (String.IsNullOrEmpty(loginEntry.Text))
			{
				MessagingCenter.Send<object, ShowWarningInfoMessage>(this, ShowWarningInfoMessage.Name, new ShowWarningInfoMessage(AppResources.Error, AppResources.ErrorEntryIsEmptyDescription));
				return;
			}
			if (String.IsNullOrEmpty(passwordEntry.Text))
			{
				MessagingCenter.Send<object, ShowWarningInfoMessage>(this, ShowWarningInfoMessage.Name, new ShowWarningInfoMessage(AppResources.Error, AppResources.ErrorEntryIsEmptyDescription));
				return;
			}

			// Both fields are known to be non-empty by this point, so this always passes.
			if (!string.IsNullOrEmpty(loginEntry.Text))
			{
				var result = await m_navi.LoginAsync(loginEntry.Text, passwordEntry.Text);
				if (result.State == ENOpResultState.Succes)
				{
					isLoged = true;
					// The label text is rebuilt from ConnectedAlarmSystem.UserNavi.Login, not from
					// loginEntry, so it shows whatever that object holds after LoginAsync.
					UpdateUI();
				}
				else
				{
					MessagingCenter.Send<object, ShowWarningInfoMessage>(this, ShowWarningInfoMessage.Name, new ShowWarningInfoMessage(AppResources.Error, AppResources.ErrorCoonectionServer));
				}
			}

		}

		async void OnRegistration()
		{
			if (String.IsNullOrEmpty(loginEntry.Text))
			{
				MessagingCenter.Send<object, ShowWarningInfoMessage>(this, ShowWarningInfoMessage.Name, new ShowWarningInfoMessage(AppResources.Error, AppResources.ErrorEntryIsEmptyDescription));
				return;
			}
			if (String.IsNullOrEmpty(passwordEntry.Text))
			{
				MessagingCenter.Send<object, ShowWarningInfoMessage>(this, ShowWarningInfoMessage.Name, new ShowWarningInfoMessage(AppResources.Error, AppResources.ErrorEntryIsEmptyDescription));
				return;
			}

			// A successful registration is followed by an explicit login with the same
			// credentials; if either call fails, the same connection error is shown.
			var resultReg = await m_navi.RegistrationAsync(loginEntry.Text, passwordEntry.Text);
			if (resultReg.State == ENOpResultState.Succes)
			{
				var resultLog = await m_navi.LoginAsync(loginEntry.Text, passwordEntry.Text);
				if (resultLog.State == ENOpResultState.Succes)
				{
					// OnLogin checks the fields again, logs in once more and refreshes the UI on
					// success; it is not awaited.
					OnLogin();
				}
				else
				{
					MessagingCenter.Send<object, ShowWarningInfoMessage>(this, ShowWarningInfoMessage.Name, new ShowWarningInfoMessage(AppResources.Error, AppResources.ErrorCoonectionServer));
				}
			}
			else
			{
				MessagingCenter.Send<object, ShowWarningInfoMessage>(this, ShowWarningInfoMessage.Name, new ShowWarningInfoMessage(AppResources.Error, AppResources.ErrorCoonectionServer));
			}

			// Runs on every path, including failures. After a success it can run before the
			// unawaited OnLogin sets isLoged, so the page may stay in its logged-out layout until
			// OnLogin's own UpdateUI call.
			UpdateUI();

		}

		async void OnLogout()
		{

			// Nothing changes unless the user confirms the dialog.
			var confirmResult = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(AppResources.LogOut, AppResources.LogOutQuestion, AppResources.Yes, AppResources.No);
			if (confirmResult)
			{
				m_navi.LogOutAsync();
				// Login and token are blanked on the shared UserNavi object, so the constructor's
				// emptiness check sees the user as logged out the next time the page opens.
				m_manager.ConnectedAlarmSystem.UserNavi.Login = string.Empty;
				m_manager.ConnectedAlarmSystem.UserNavi.AccesTocken = string.Empty;
				// Saved under the same NaviUserKey that the constructor reads, so the cleared
				// record replaces the stored one.
				await m_storage.SaveValueAsync<UserNavi>(m_manager.ConnectedAlarmSystem.UserNavi, NaviService.NaviUserKey);
				isLoged = false;
				UpdateUI();
			}
		}


		/// <summary>
		/// Makes the two groups exclusive. Entries and the login and registration buttons show only
		/// when logged out; the label and logout button show only when logged in.
		/// </summary>
		void UpdateUI()
		{
			if (isLoged)
			{
				loginEntry.IsVisible = false;
				passwordEntry.IsVisible = false;
				btnLogin.IsVisible = false;
				btnRegistration.IsVisible = false;

				loginLabel.IsVisible = true;
				btnLogout.IsVisible = true;

				// For example, a login of "demo" gives NameConected followed by "<demo>".
				loginLabel.Text = AppResources.NameConected + "<" + m_manager.ConnectedAlarmSystem.UserNavi.Login + ">";
			}
			else
			{
				loginEntry.IsVisible = true;
				passwordEntry.IsVisible = true;
				btnLogin.IsVisible = true;
				btnRegistration.IsVisible = true;

				loginLabel.IsVisible = false;
				btnLogout.IsVisible = false;
			}
		}

	}
}
