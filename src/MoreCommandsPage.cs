/*
 * Builds a modal page with a back toolbar above a two-column, three-row grid of command buttons,
 * whose contents depend on the model of the connected alarm system. For the MM350 model, the first
 * two rows hold four buttons that each send one command through
 * IAlarmSystemsManager.ExecuteCommandAsync, and the bottom row holds two buttons with empty text
 * and empty click handlers. For any other model, all six cells hold such empty buttons. The back
 * action pops the modal once, and a captured flag makes later taps do nothing. The toolbar and
 * grid are stacked and set as the page content.
 */
using System;
using MagnuM.Core;
using Xamarin.Forms;

namespace MagnuM
{
    public class MoreCommandsPage : ContentPage
    {
        public MoreCommandsPage()
        {
            // The style service is resolved once and supplies both the page background and the
            // grid background colors.
            var visualStyleService = DependencyService.Get<IVisualStyleService>();
            BackgroundColor = visualStyleService.MainBackgroundColor;

            #region Commands

            // The lambda captures this flag. It is set before the await, so a second tap during
            // the pop animation returns early instead of calling PopModalAsync again.
            bool canceled = false;
            Action cancel = async () =>
            {
                if (canceled)
                    return;
                canceled = true;
                await Navigation.PopModalAsync();
            };

            var topToolbar = new ToolbarView
            {
                ButtonText = AppResources.Back,
                ButtonAction = cancel
            };

            // Three star rows and two star columns split the area equally. With 1 unit of spacing,
            // the toolbar-colored background shows through as separator lines. On a 300-wide grid,
            // each column gets (300 - 0.5 padding - 1 spacing) / 2 = 149.25.
            var gridCommands = new Grid
            {
                RowSpacing = 1,
                ColumnSpacing = 1,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = visualStyleService.ToolbarBackgroundColor,
                Padding = new Thickness(0.5, 0, 0, 0.5),

                RowDefinitions =
                {
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions =
                {
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            var mgr = DependencyService.Get<IAlarmSystemsManager>();
            // ConnectedAlarmSystem and its Info are dereferenced without checks, so a connected
            // system must exist when this page is constructed.
            if (mgr.ConnectedAlarmSystem.Info.Model == EAlarmSystemModel.MM350)
            {
                #region MM 350
                // Row 1

                var ahjOn = new GridButtonView(Device.OnPlatform<double>(0.6, 0.4, 0.4));
                // The first argument is a key string and the second the localized text shown on
                // the button.
                ahjOn.UpdateInfo("moreCommands_ahjOn", AppResources.AhjOn);
                // The manager is fetched again from DependencyService when the button is clicked,
                // rather than reusing mgr from construction time.
                ahjOn.Clicked += async (sender, e) => await DependencyService.Get<IAlarmSystemsManager>().ExecuteCommandAsync(EMotoCommands.AhjOn);
                // Children.Add takes the column before the row, so (0, 0) is the top-left cell and
                // (1, 0) the top-right.
                gridCommands.Children.Add(ahjOn, 0, 0);

                var ahjOff = new GridButtonView(Device.OnPlatform<double>(0.6, 0.4, 0.4));
                ahjOff.UpdateInfo("moreCommands_ahjOff", AppResources.AhjOff);
                ahjOff.Clicked += async (sender, e) => await DependencyService.Get<IAlarmSystemsManager>().ExecuteCommandAsync(EMotoCommands.AhjOff);
                gridCommands.Children.Add(ahjOff, 1, 0);

                var serviceModeOn = new GridButtonView(Device.OnPlatform<double>(0.6, 0.4, 0.4));
                serviceModeOn.UpdateInfo("moreCommands_serviceModeOn", AppResources.ServiceModeOn);
                serviceModeOn.Clicked += async (sender, e) => await DependencyService.Get<IAlarmSystemsManager>().ExecuteCommandAsync(EMotoCommands.ServiceModeOn);
                gridCommands.Children.Add(serviceModeOn, 0, 1);

                var serviceModeOff = new GridButtonView(Device.OnPlatform<double>(0.6, 0.4, 0.4));
                serviceModeOff.UpdateInfo("moreCommands_serviceModeOff", AppResources.ServiceModeOff);
                serviceModeOff.Clicked += async (sender, e) => await DependencyService.Get<IAlarmSystemsManager>().ExecuteCommandAsync(EMotoCommands.ServiceModeOff);
                gridCommands.Children.Add(serviceModeOff, 1, 1);

                // Row 3

                var button1 = new GridButtonView(Device.OnPlatform<double>(0.6, 0.4, 0.4));
                // These bottom-row buttons are still added so that the third row's cells are
                // filled like the others.
                button1.UpdateInfo("empty", string.Empty);
                button1.Clicked += async (sender, e) =>
                {
                };
                gridCommands.Children.Add(button1, 0, 2);

                var button2 = new GridButtonView(Device.OnPlatform<double>(0.6, 0.4, 0.4));
                button2.UpdateInfo("empty", string.Empty);
                button2.Clicked += async (sender, e) =>
                {
                };
                gridCommands.Children.Add(button2, 1, 2);
                #endregion
            }
            else
            {
                #region MM350 PSTN
                // Row 1

                var button1 = new GridButtonView(Device.OnPlatform<double>(0.6, 0.4, 0.4));
                // For models other than MM350, every cell gets the same empty key, empty text and
                // empty handler.
                button1.UpdateInfo("empty", string.Empty);
                button1.Clicked += async (sender, e) =>
                {
                };
                gridCommands.Children.Add(button1, 0, 0);

                var button2 = new GridButtonView(Device.OnPlatform<double>(0.6, 0.4, 0.4));
                button2.UpdateInfo("empty", string.Empty);
                button2.Clicked += async (sender, e) =>
                {
                };
                gridCommands.Children.Add(button2, 1, 0);

                var button3 = new GridButtonView(Device.OnPlatform<double>(0.6, 0.4, 0.4));
                button3.UpdateInfo("empty", string.Empty);
                button3.Clicked += async (sender, e) =>
                {
                };
                gridCommands.Children.Add(button3, 0, 1);

                var button4 = new GridButtonView(Device.OnPlatform<double>(0.6, 0.4, 0.4));
                button4.UpdateInfo("empty", string.Empty);
                button4.Clicked += async (sender, e) =>
                {
                };
                gridCommands.Children.Add(button4, 1, 1);

                // Row 3

                var button5 = new GridButtonView(Device.OnPlatform<double>(0.6, 0.4, 0.4));
                button5.UpdateInfo("empty", string.Empty);
                button5.Clicked += async (sender, e) =>
                {
                };
                gridCommands.Children.Add(button5, 0, 2);

                var button6 = new GridButtonView(Device.OnPlatform<double>(0.6, 0.4, 0.4));
                button6.UpdateInfo("empty", string.Empty);
                button6.Clicked += async (sender, e) =>
                {
                };
                gridCommands.Children.Add(button6, 1, 2);
                #endregion
            }

            #endregion

            // The toolbar sits above the grid with 10 units between them, and the grid expands to
            // fill the remaining height.
            var mainView = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                Children = { topToolbar, gridCommands }
            };

            // Device.OnPlatform(20, 0, 0) gives a top padding of 20 on iOS only, which keeps the
            // content below the status bar area there.
            Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);
            Content = mainView;
        }
    }
}
