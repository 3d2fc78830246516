/*
 * Builds a modal page of three switches bound two-way to the shared AppSettings of the manager, so
 * each toggle changes the settings in memory at once. The Ready button only closes the page and
 * persists what is already there.
 */
using System;
using MagnuM.Core;
using Xamarin.Forms;

namespace MagnuM
{
    /// <summary>
    /// The application's settings, one switch each; Ready closes the page and saves them.
    /// </summary>
    public class AppSettingsPage : ContentPage
    {
        public AppSettingsPage()
        {
            var visualStyleService = DependencyService.Get<IVisualStyleService>();
            var manager = DependencyService.Get<IAlarmSystemsManager>();

            BackgroundColor = visualStyleService.MainBackgroundColor;

            // Set before the first await, so a second tap cannot pop or save twice.
            bool closed = false;
            // The action runs at click time, after the whole constructor, so the closed flag and
            // manager it captures are ready by then.
            var toolbar = new ToolbarView
            {
                ButtonText = AppResources.ReadyBtn,
                ButtonAction = async () =>
                {
                    if (closed)
                        return;
                    closed = true;
                    // The page is popped first and saving starts only after that; the switches
                    // have already written into manager.AppSettings.
                    await Navigation.PopModalAsync();
                    await manager.SaveDataAsync();
                }
            };

            var section = new TableSection();
            section.Add(CreateSwitchCell(manager.AppSettings, AppResources.AutoConnect, nameof(AppSettings.AutoConnect)));
            section.Add(CreateSwitchCell(manager.AppSettings, AppResources.SavePassword, nameof(AppSettings.SavePassword)));
            section.Add(CreateSwitchCell(manager.AppSettings, AppResources.DisableSound, nameof(AppSettings.DisableSound)));

            var table = new TableView
            {
                Intent = TableIntent.Settings,
                Root = new TableRoot { section },
            };

            // Device.OnPlatform gives iOS a top padding of 20 and gives Android and Windows Phone
            // none.
            Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);
            Content = new StackLayout
            {
                Spacing = 10,
                Children = { toolbar, table }
            };
        }

        private static ExtendedSwitchCell CreateSwitchCell(AppSettings settings, string text, string property)
        {
            var cell = new ExtendedSwitchCell { Text = text, BindingContext = settings };
            // TwoWay makes toggling the switch write straight into the shared AppSettings object
            // named by property.
            cell.SetBinding(ExtendedSwitchCell.OnProperty, property, BindingMode.TwoWay);
            return cell;
        }
    }
}
