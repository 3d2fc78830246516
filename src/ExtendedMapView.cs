/*
 * A map control that shows the connected alarm system's last reported position as a single pin and
 * today's track as a list of positions. The constructor subscribes to the "UpdateMap" message,
 * which asks for the track. It also subscribes to the connected system's PropertyChanged, so that
 * LastPoint changes move the pin. On the track path, UpdateTrackOnMap builds the service key and
 * today's time range, and GetListTrack awaits the navigation service. GetListTrack then drops zero
 * points and publishes the positions through the bindable GeoData property.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace MagnuM
{
    public class ExtendedMapView : Map
    {
        /// <summary>
        /// A single pin reused for every last-position update; only its label and position change.
        /// </summary>
        private Pin m_systemPosition;
        private IList<Position> track;
        /// <summary>
        /// Two-way bindable track positions, null until the first successful track request.
        /// </summary>
        public static readonly BindableProperty GeoDataProperty =
             BindableProperty.Create<ExtendedMapView, IList<Position>>(p => p.GeoData, default(IList<Position>), BindingMode.TwoWay);
        public IList<Position> GeoData
        {
            get { return (List<Xamarin.Forms.Maps.Position>)GetValue(GeoDataProperty); }
            set { SetValue(GeoDataProperty, value); }
        }
        /// <summary>
        /// Backing list reused across track requests; GetListTrack clears and refills it, and this
        /// is the instance assigned to GeoData.
        /// </summary>
        private IList<Position> listPosition;

        public static readonly BindableProperty MarkersProperty =
          BindableProperty.Create<ExtendedMapView, List<Pin>>(p => p.Markers, default(List<Pin>), BindingMode.TwoWay);

        public List<Pin> Markers
        {
            get { return (List<Pin>)GetValue(MarkersProperty); }
            set { SetValue(MarkersProperty, value); }
        }

        public IList<Position> Track
        {
            get { return track; }
            set { track = value; }
        }

        /// <summary>
        /// The system whose PropertyChanged is currently handled; it is compared with the manager's
        /// connected system so that the handler is not attached twice.
        /// </summary>
        private IAlarmSystem _subscribedSys;

        public ExtendedMapView()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            IsShowingUser = true;

            m_systemPosition = new Pin() { Type = PinType.SearchResult };
            listPosition = new List<Position>();
            // Subscribe runs after the pin exists because it immediately calls UpdateLastPosition,
            // which writes to the pin.
            Subscribe();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IAlarmSystem.LastPoint))
            {
                UpdateLastPosition();
            }
        }

        private void Subscribe()
        {
            // Registered before the early return below, so a message from any sender triggers a
            // track refresh.
            MessagingCenter.Subscribe<object>(this, "UpdateMap", (sender) =>
            {
                UpdateTrackOnMap();
            });
            
            var sysManager = DependencyService.Get<IAlarmSystemsManager>();
            if (sysManager.ConnectedAlarmSystem != null)
            { 
                if (_subscribedSys == sysManager.ConnectedAlarmSystem)
                    return;
            }

            // Detach from the previous system before switching, so that a system that is no longer
            // connected stops moving the pin.
            Unsubscribe();

            _subscribedSys = sysManager.ConnectedAlarmSystem;
            if (_subscribedSys != null)
                _subscribedSys.PropertyChanged += OnPropertyChanged;

            // Runs the handler once by hand, so the pin shows the current last point without
            // waiting for a change; with no system connected, UpdateLastPosition does nothing.
            OnPropertyChanged(_subscribedSys, new PropertyChangedEventArgs(nameof(IAlarmSystem.LastPoint)));
        }

        private void Unsubscribe()
        {
            if (_subscribedSys != null)
            {
                _subscribedSys.PropertyChanged -= OnPropertyChanged;
            }
        }

        /// <summary>
        /// запрашивает последнюю координату текущей подключенной системы и обновляет на карте
        /// </summary>
        public void UpdateLastPosition()
        {
            var curSys = DependencyService.Get<IAlarmSystemsManager>().ConnectedAlarmSystem;
            if (curSys != null)
            {
                var dt =curSys.LastPoint.Date; 
                // A default DateTime means no point has been received yet, so nothing is drawn.
                if (dt != new DateTime())
                {
                    double lat = curSys.LastPoint.Latitude;
                    double lon = curSys.LastPoint.Longitude;
                    // A zero latitude or longitude counts as no fix, so (0, 37.6) leaves the map
                    // unchanged.
                    if (lat != 0.0)
                    {
                        if (lon != 0.0)
                        {
                            Position position = new Position(lat, lon);
                            // The label shows the point's time converted to the local time zone.
                            m_systemPosition.Label = System.TimeZone.CurrentTimeZone.ToLocalTime(curSys.LastPoint.Date).ToString();
                            m_systemPosition.Position = position;

                            // Clearing Pins leaves the system pin as the only pin, and Markers
                            // gets a new one-element list, so binding sees a new value.
                            Pins.Clear();
                            Pins.Add(m_systemPosition);
                            List<Pin> markers = new List<Pin>();
                            markers.Add(m_systemPosition);
                            Markers = markers;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// запрашивает трек с сервера трекинга и отображает на карте
        /// </summary>
        async public void UpdateTrackOnMap()
        {
            IAlarmSystem curSys;
            try
            {
                var sysManager = DependencyService.Get<IAlarmSystemsManager>();
                curSys = sysManager.ConnectedAlarmSystem;//получаем текущую систему

                if (curSys == null)
                    return;
                // Demo systems never request a track.
                if (curSys.Info.IsDemo)
                    return;
                // Without an access token, the stored positions are cleared but GeoData is not
                // reassigned.
                if (string.IsNullOrEmpty(curSys.UserNavi.AccesTocken))
                {
                    listPosition.Clear();
                    return;
                }
                // The service key is the system id, encoded as UTF-8 bytes and then Base64.
                var skey = Convert.ToBase64String(Encoding.UTF8.GetBytes(curSys.Info.SystemId));
                if (skey == null)
                    return;

                DateTime dt = DateTime.Now;

                // Today's local range, from 00:00:00 to 23:59:59.
                string from = (new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0).ToUnixTimestamp()).ToString();
                string to = (new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59).ToUnixTimestamp()).ToString();

                GetListTrack(curSys, skey, from, to);
            }
            catch (Exception ex)
            {
                MT3.Util.Logger.Error("ExtendedMapView:UpdateMap " + ex);
            }
        }

        /// <summary>
        /// запрашиает точки трека с сервера трекинга
        /// </summary>
        /// <param name="curSys"></param>
        /// <param name="skey"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        async void GetListTrack(IAlarmSystem curSys, string skey, string from, string to)
        {
            // An empty key ends the request without changing the track.
            if (string.IsNullOrEmpty(skey))
                return;
            var naviService = DependencyService.Get<INaviService>();
            NOpResult<List<GpsPoint>> res = await naviService.GetGeoInfoAsync(skey, from, to);//получаем координаты трека
            if (res == null)
                return;
            // A null result or any state other than success leaves the current track in place.
            if (res.State != ENOpResultState.Succes)
                return;
            IList<GpsPoint> track = GpsPointsFilter.RemoveZeroPoints(res.Result);
            // GeoData is set to null first, so that assigning the same list instance afterwards
            // counts as a new value for the bindable property.
            GeoData = null;
            listPosition.Clear();//очищает от старых
            foreach (var gppoint in track)
            {
                listPosition.Add(new Position(gppoint.Latitude, gppoint.Longitude));//конвертируем точки в удобный для карты формат
            }

            GeoData = listPosition;
        }
    }
}
