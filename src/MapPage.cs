using System;
using MagnuM.Core;
using Xamarin.Forms;

namespace MagnuM
{
    /// <summary>
    /// The map section: the connected system on the map, and the way to the tracking login.
    /// </summary>
    public class MapPage : ContentPage
    {
        public MapPage()
        {
            var toolbar = new ToolbarView
            {
                ButtonText = AppResources.Enter,
                ButtonAction = async () => await Navigation.PushModalAsync(new NaviLoginPage())
            };

            Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);
            Content = new StackLayout
            {
                Spacing = 0,
                Children = { toolbar, new ExtendedMapView() }
            };
        }

        /// <summary>
        /// True while the map asks for its track; the section that hides the map clears it.
        /// </summary>
        public bool IsPingStarted { get; set; }

        /// <summary>
        /// Asks the map for its track now and then every few seconds, until IsPingStarted is
        /// cleared.
        /// </summary>
        public void ping()
        {
            if (IsPingStarted)
                return;

            IsPingStarted = true;
            MessagingCenter.Send<object>(this, "UpdateMap");
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                if (IsPingStarted)
                    MessagingCenter.Send<object>(this, "UpdateMap");
                return IsPingStarted;
            });
        }
    }
}
