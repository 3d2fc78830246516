/*
 * Builds the settings screen as a 3-by-2 grid of six GridButtonView tiles. Five tiles push a modal
 * page, and one starts disconnecting through IAlarmSystemsManager. The grid's toolbar-colored
 * background shows through its one-unit row and column spacing as lines between the tiles.
 * ShowModalPageMessage wraps a Page in a BaseMessageT<Page>.
 */
using System;

using MagnuM.Core;
using Xamarin.Forms;
namespace MagnuM
{
	public class SettingsPageView : StackLayout
	{
		const int Rows = 3;
		const int Columns = 2;

		public SettingsPageView()
		{
			IVisualStyleService styleService = DependencyService.Get<IVisualStyleService>();
			BackgroundColor = styleService.MainBackgroundColor;

			this.VerticalOptions = LayoutOptions.FillAndExpand;
			this.HorizontalOptions = LayoutOptions.FillAndExpand;

			var grid = new Grid {
				BackgroundColor = styleService.ToolbarBackgroundColor,
				Padding = new Thickness(0.5, 0, 0, 0.5), 
                RowSpacing = 1, ColumnSpacing = 1,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// Star-sized rows and columns split the space equally among the Rows×Columns cells.
			for (int i=0; i<Rows; ++i)
			{
				grid.RowDefinitions.Add (new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) });
			}
			for (int i=0; i<Columns; ++i)
			{
				grid.ColumnDefinitions.Add (new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) });
			}

			// All modal-opening handlers share this flag. While one awaited push is in progress,
			// further taps on any of those tiles are ignored, and the flag clears once the push
			// returns.
			bool modalShowed = false;

			// The image scale is 0.6 on iOS and 0.4 on Android and Windows Phone. With 0.4, the
			// image box is 0.2 of the tile and starts at y 0.4/2+0.2 = 0.4.
			var moreBtn = new GridButtonView(Device.OnPlatform(0.6, 0.4, 0.4));
			moreBtn.UpdateInfo("settings_moreCommands", AppResources.SettingsMoreCommandsBtn);
			moreBtn.Clicked += async delegate(object sender, EventArgs e) {
				if(!modalShowed)
				{
					modalShowed = true;
					var pg = new MoreCommandsPage();
					await Navigation.PushModalAsync(pg);
					modalShowed = false;
				}
			};
			// Grid.Children.Add takes the column and then the row, so this tile sits at top-left
			// and the logout tile at top-right.
			grid.Children.Add(moreBtn, 0, 0);

			var logoutBtn = new GridButtonView(Device.OnPlatform(0.6, 0.4, 0.4));
			logoutBtn.UpdateInfo("settings_logOut", AppResources.SettingsLogOutBtn);
			// Logout does not check modalShowed and calls BeginDisconnect on each tap.
			logoutBtn.Clicked += delegate(object sender, EventArgs e) {
				var manager = DependencyService.Get<IAlarmSystemsManager>();
				manager.BeginDisconnect();
			};
			grid.Children.Add(logoutBtn, 1, 0);

			var phonesBtn = new GridButtonView(Device.OnPlatform(0.6, 0.4, 0.4));
			phonesBtn.UpdateInfo("settings_phones", AppResources.SettingsPhonesBtn);
			phonesBtn.Clicked += async delegate(object sender, EventArgs e) {
				if(!modalShowed)
				{
					modalShowed = true;
					var pg = new PhonesPage();
					await Navigation.PushModalAsync(pg);
					modalShowed = false;
				}
			};
			grid.Children.Add(phonesBtn, 0, 1);

			var sensorsBtn = new GridButtonView (Device.OnPlatform(0.6, 0.4, 0.4));
			sensorsBtn.UpdateInfo("settings_sensors", AppResources.SettingsSensorsBtn);
			sensorsBtn.Clicked += async delegate(object sender, EventArgs e) {
				if(!modalShowed)
				{
					modalShowed = true;
					var pg = new SensorsSettingsPage();
					await Navigation.PushModalAsync(pg);
					modalShowed = false;
				}
			};
			grid.Children.Add (sensorsBtn, 1, 1);

			var historyBtn = new GridButtonView (Device.OnPlatform(0.6, 0.4, 0.4));
			historyBtn.UpdateInfo("settings_history", AppResources.SettingsHistoryBtn);
			historyBtn.Clicked += async delegate(object sender, EventArgs e) {
				if(!modalShowed)
				{
					modalShowed = true;
					var pg = new HistoryPage();
					await Navigation.PushModalAsync(pg);
					modalShowed = false;
				}
			};
			grid.Children.Add (historyBtn, 0, 2);

			var appBtn = new GridButtonView (Device.OnPlatform(0.6, 0.4, 0.4));
			appBtn.UpdateInfo("settings_app", AppResources.SettingsAppBtn);
			appBtn.Clicked += async delegate(object sender, EventArgs e) {
				if(!modalShowed)
				{
					modalShowed = true;
					var pg = new AppSettingsPage();
					await Navigation.PushModalAsync(pg);
					modalShowed = false;
				}
			};
			grid.Children.Add (appBtn, 1, 2);

			Children.Add(grid);
			// The page gives the iOS status-bar inset; the grid adds none of its own.
			Padding = new Thickness (0);
		}
	}

	/// <summary>
	/// Passes the page to show to the base constructor as the message's payload.
	/// </summary>
	public class ShowModalPageMessage : BaseMessageT<Page>
	{
		public ShowModalPageMessage(Page page)
			: base (page)
		{
		}
	}



}
