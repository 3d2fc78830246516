/*
 * Connects to a real alarm system through a Protocol_1 instance and maps the outcome onto
 * ConnectionState, which raises PropertyChanged on change. After connecting, commands pass through
 * to the protocol, and the protocol's own State changes keep updating ConnectionState.
 * UpdateNaviInfo separately logs in to an INaviService and copies the tracker's last point and
 * ping time into the shared IAlarmSystem. DateTimeExtensions converts that ping time from Unix
 * seconds.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MagnuM
{
    public class MotoAlarmSystemBridge : IAlarmSystemBridge, INotifyPropertyChanged
    {
        IAlarmSystem    m_system;
        IProtocol       m_protocol;
        INaviService m_navi;

        EAlarmSystemConnectionState _ConnectionState;

        public MotoAlarmSystemBridge(IAlarmSystem system)
        {
            m_system = system;
        }

        #region IAlarmSystemBridge implementation

        public async Task ConnectAsync()
        {
            ConnectionState = EAlarmSystemConnectionState.Connecting;

            // The old protocol is detached before it disconnects, so its closing state changes
            // cannot reach ConnectionState.
            if (m_protocol != null){
                m_protocol.PropertyChanged -= OnProtocolPropertyChanged;
                m_protocol.Disconnect();
            }

            // The handler is attached only after ConnectAsync returns, so the returned state alone
            // decides the result: WrongCode becomes NoClient, and anything other than Connected
            // becomes Disconected.
            m_protocol = new Protocol_1();
            var state = await m_protocol.ConnectAsync(m_system);
            m_protocol.PropertyChanged += OnProtocolPropertyChanged;

            if (state == EProtocolConnectionState.Connected)
                ConnectionState = EAlarmSystemConnectionState.Connected;
            else if (state == EProtocolConnectionState.WrongCode)
                ConnectionState = EAlarmSystemConnectionState.NoClient;
            else
                ConnectionState = EAlarmSystemConnectionState.Disconected;
        }

        public async Task UpdateNaviInfo()
        {
            await ConnectToNaviAsync();
        }

        public async Task ExecuteCommandAsync(UInt64 command)
        {
            // Before the first connect there is no protocol, and the command is dropped.
            if (m_protocol != null) {
                await m_protocol.ExecuteCommandAsync(command);
            }
        }

        public async Task DisconnectAsync()
        {
            // The protocol stays subscribed, so State changes it raises later still update
            // ConnectionState.
            if (m_protocol != null) {
                m_protocol.Disconnect();
                ConnectionState = EAlarmSystemConnectionState.Disconected;
            }
        }

        #endregion

        #region ObservableObject

        public EAlarmSystemConnectionState ConnectionState {
            get { return _ConnectionState; }

            private set {
                if (_ConnectionState != value)
                {
                    _ConnectionState = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Triggers PropertyChanged event
        /// </summary>
        /// <param name="propertyName"></param>
        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion ObservableObject

        #region Protocol_1

        private void OnProtocolPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            var protocol = sender as IProtocol;

            // Here a protocol NoClient maps to Disconected, and other states leave ConnectionState
            // unchanged.
            if (e.PropertyName == "State"){
                if (protocol.State == EProtocolState.NoClient)
                    ConnectionState = EAlarmSystemConnectionState.Disconected;
                else if (protocol.State == EProtocolState.Connected)
                        ConnectionState = EAlarmSystemConnectionState.Connected;
            }
        }

        #endregion

        private async Task ConnectToNaviAsync()
        {
            var systemId = m_system.Info.SystemId;
            // Login uses the raw SystemId, while the tracker lookup uses its Base64 form; for
            // example "abc" becomes "YWJj".
            var login_bin = Encoding.UTF8.GetBytes(systemId);
            var login_base64 = Convert.ToBase64String(login_bin);
            var   pass_base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(m_system.Info.SecretCode));

            // A new service instance is fetched on every call.
            m_navi = DependencyService.Get<INaviService>(DependencyFetchTarget.NewInstance);

            var loginResult = await m_navi.LoginOrRegistrationAsync(systemId, pass_base64);
            // Any failed step returns silently and leaves LastPoint and LastUpdate untouched.
            if (loginResult.State != ENOpResultState.Succes)
                return;

            var trackerInfoResult = await m_navi.GetTrackerInfoAsync(login_base64);

            if (trackerInfoResult.State != ENOpResultState.Succes)
                return;

            var point = new GpsPoint();
            var info = trackerInfoResult.Result;

            point.SetInfo(info.Dynamic);

            m_system.LastPoint = point;

            if (info.Dynamic.ContainsKey("lastping"))
            {
                // Parsing uses the current culture's number format; "1000" becomes 1970-01-01
                // 00:16:40 UTC.
                var s = double.Parse(info.Dynamic["lastping"]);
                m_system.LastUpdate = s.UnixToDateTime();
            }
        }
    }

    public static class DateTimeExtensions
    {
        public static DateTime UnixToDateTime(this int dt)
        {
            return UnixToDateTime((double)dt);
        }

        public static DateTime UnixToDateTime(this double dt)
        {
            // The result is marked Utc, so 86400 gives 1970-01-02 00:00 UTC.
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(dt);
            return dtDateTime;
        }

        public static DateTime UnixToDateTime(this float dt)
        {
            return UnixToDateTime((double)dt);
        }

        public static int ToUnixTimestamp(this DateTime date)
        {
            var unixEpoch = new DateTime(1970, 1, 1);
            // An Unspecified date is treated as local time. Flooring turns 90.7 seconds into 90,
            // and Convert.ToInt32 throws OverflowException once the value leaves the Int32 range.
            var diff = (date.ToUniversalTime() - unixEpoch);
            var ts = Convert.ToInt32(Math.Floor(diff.TotalSeconds));
            return ts;
        }
    }
}
