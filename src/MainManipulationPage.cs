/*
 * Shows the main view built from the system's info model, with 20 units of top padding on iOS
 * only.
 */
using Xamarin.Forms;

namespace MagnuM {
    public class MainManipulationPage : ContentPage {
        public MainManipulationPage( IAlarmSystem system ) {
            Padding = new Thickness(0, Device.OnPlatform<int>( 20, 0, 0 ), 0, 0);
            Content = MainView.GetMainView( system.Info.Model );
        }

    }
}
