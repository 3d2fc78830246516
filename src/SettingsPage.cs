/*
 * Shows a SettingsPageView, with 20 units of top padding on iOS only.
 */
using Xamarin.Forms;

namespace MagnuM {
    public class SettingsPage : ContentPage {
        public SettingsPage() {
            Padding = new Thickness(0, Device.OnPlatform<int>(20, 0, 0), 0, 0);
            Content = new SettingsPageView();
        }
    }
}
