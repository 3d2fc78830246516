/*
 * Shows a map that fills its layout, with the user's location and a pin at the connected alarm
 * system's last reported point, and centers on that point when it changes. The constructor
 * subscribes to the system that the alarm systems manager from the dependency service reports as
 * connected. LastPoint property changes go through Update, which moves the pin and the visible
 * region.
 */
using MagnuM.Core;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace MagnuM
{
	public class MapView : Map
    {
        /// <summary>
        /// This pin is reused on every update, so a new point moves it instead of adding another
        /// pin.
        /// </summary>
        Pin m_systemPosition;

        public MapView()
		{
			VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

			IsShowingUser = true;

            m_systemPosition = new Pin { Type = PinType.Place };

            Subscribe();
        }

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LastPoint")
            {
                Update(sender as IAlarmSystem);
            }
        }

        IAlarmSystem _subscribedSys;
        void Subscribe()
        {
            IAlarmSystemsManager alarmSystemsManager = DependencyService.Get<IAlarmSystemsManager>();

            // If this view is already subscribed to the connected system, it returns early so the
            // handler is not attached twice.
            if (alarmSystemsManager.ConnectedAlarmSystem != null && _subscribedSys == alarmSystemsManager.ConnectedAlarmSystem)
            {
                return;
            }

            Unsubscribe();

            _subscribedSys = alarmSystemsManager.ConnectedAlarmSystem;
            if (_subscribedSys == null)
            {
                return;
            }
            _subscribedSys.PropertyChanged += OnPropertyChanged;
            // Calls the handler once directly, so the pin is placed at the current point without
            // waiting for the next change.
            OnPropertyChanged(_subscribedSys, new System.ComponentModel.PropertyChangedEventArgs("LastPoint"));
        }

        void Unsubscribe()
        {
            if (_subscribedSys != null)
            {
                _subscribedSys.PropertyChanged -= OnPropertyChanged;
            }
        }

        void Update(IAlarmSystem curSys) 
        {
            if (curSys != null)
            {
                // A default date is treated as no point reported yet, and the map is left
                // unchanged.
                if (curSys.LastPoint.Date != default(DateTime))
                {
                    Position position = new Position(curSys.LastPoint.Latitude, curSys.LastPoint.Longitude);

                    m_systemPosition.Label = curSys.Info.Name + " - " + curSys.LastPoint.Date.ToString();
                    m_systemPosition.Position = position;
                    // This check stops later updates from adding the same pin again.
                    if (!Pins.Contains(m_systemPosition))
                        Pins.Add(m_systemPosition);

                    MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(0.3)));
                }
            }
        }
    }
}
