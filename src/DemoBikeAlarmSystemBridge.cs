/*
 * Simulates an alarm system with no device behind it. ConnectAsync fills the shared IAlarmSystem
 * with random levels, a fixed GPS point and a single event, and ExecuteCommandAsync switches mode
 * flags on that same object after a fixed delay. ConnectionState is the only state the bridge
 * keeps itself, and it raises PropertyChanged on each change, so subscribers see Connecting and
 * then Connected. AlarmSystemEvent holds the event entries, each a date and a description stripped
 * of markup.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MagnuM
{
    public class DemoBikeAlarmSystemBridge : IAlarmSystemBridge, INotifyPropertyChanged
    {
        /// <summary>
        /// Everything this bridge produces is written into this system object rather than returned.
        /// </summary>
        IAlarmSystem            m_system;

        EAlarmSystemConnectionState _ConnectionState;

        public DemoBikeAlarmSystemBridge(IAlarmSystem system)
        {
            m_system                = system;
        }

        #region IAlarmSystemBridge implementation

        public async Task UpdateNaviInfo()
        {
            // No awaits run here, so the call completes synchronously and leaves exactly one
            // event, dated an hour ago.
            m_system.Events.Clear();
            m_system.Events.Add(new AlarmSystemEvent(DateTime.Now.AddHours(-1), "Power On"));
        }

        public async Task ConnectAsync()
        {
            ConnectionState = EAlarmSystemConnectionState.Connecting;

            // Random.Next excludes its upper bound, so BalanceLevel is 1..148, BatteryLevel and
            // GpsLevel 0..99, GsmLevel 0..98 and BatteryVoltage 1..4.
            m_system.BalanceLevel   = new Random().Next(1, 149);
            m_system.BatteryLevel   = new Random().Next(0, 100);
            m_system.GpsLevel       = new Random().Next(0, 100);
            m_system.GsmLevel       = new Random().Next(0, 99);
            m_system.BatteryVoltage = new Random().Next(1, 5);
            m_system.LastUpdate        = DateTime.Now;

            m_system.LastPoint = new GpsPoint() { Date = DateTime.Now, Latitude = 48.5136325, Longitude = 34.5959727 };

            await UpdateNaviInfo();

            // Subscribers see Connecting for at least 200 ms before Connected.
            await Task.Delay(200);

            ConnectionState = EAlarmSystemConnectionState.Connected;
        }

        public async Task DisconnectAsync()
        {
            ConnectionState = EAlarmSystemConnectionState.Disconected;
        }

        public async Task ExecuteCommandAsync(UInt64 command)
        {
            await Task.Delay(600);

            // Any UInt64 casts to the enum; a value matching no case does nothing beyond the 600
            // ms wait.
            var cmd = (EBikeCommands)command;

            switch (cmd)
            {
                // Each mode command clears the other two modes and PowerOff before setting its
                // own, so only one of the four flags is switched on.
                case EBikeCommands.SetModeBeacon:
                    m_system.StateOff(EBikeState.PowerOff);
                    m_system.StateOff(EBikeState.ModeTracker);
                    m_system.StateOff(EBikeState.ModeProtection);
                    m_system.StateOn(EBikeState.ModeBeacon);
                    break;

                case EBikeCommands.SetModeProtection:
                    m_system.StateOff(EBikeState.PowerOff);
                    m_system.StateOff(EBikeState.ModeTracker);
                    m_system.StateOff(EBikeState.ModeBeacon);
                    m_system.StateOn(EBikeState.ModeProtection);
                    break;

                case EBikeCommands.SetModeTracker:
                    m_system.StateOff(EBikeState.PowerOff);
                    m_system.StateOff(EBikeState.ModeProtection);
                    m_system.StateOff(EBikeState.ModeBeacon);
                    m_system.StateOn(EBikeState.ModeTracker);
                    break;

                case EBikeCommands.PowerOff:
                    m_system.StateOff(EBikeState.ModeProtection);
                    m_system.StateOff(EBikeState.ModeBeacon);
                    m_system.StateOff(EBikeState.ModeTracker);
                    m_system.StateOn(EBikeState.PowerOff);
                    break;

                case EBikeCommands.LogOut:
                    // The manager is resolved at call time, so it must be registered by then;
                    // BeginDisconnect is not awaited.
                    var manager = DependencyService.Get<IAlarmSystemsManager>();
                    manager.BeginDisconnect();
                    break;

                case EBikeCommands.GoToMap:
                    // Receivers subscribed to GoToAppSectionMessage.Name with an object sender
                    // type get this bridge as the sender.
                    MessagingCenter.Send<object, GoToAppSectionMessage>(this, GoToAppSectionMessage.Name, new GoToAppSectionMessage(AppSection.Map));
                    break;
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
            // Copying the handler to a local means it cannot turn null between the check and the
            // call.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion ObservableObject
    }

    public class AlarmSystemEvent
    {
        public AlarmSystemEvent(DateTime date, string description)
        {
            Date        = date;
            // A null description makes Regex.Replace throw ArgumentNullException.
            Description = DeleteTagFromDescription(description);
        }

        private string DeleteTagFromDescription(string str)
        {
            // Tags and &nbsp; are removed and the ends trimmed, then runs of whitespace collapse
            // to one space: "<b>Power</b>&nbsp;  On" becomes "Power  On" and then "Power On".
            str = System.Text.RegularExpressions.Regex.Replace(str, @"<[^>]+>|&nbsp;", String.Empty).Trim();
            str = System.Text.RegularExpressions.Regex.Replace(str, @"\s{2,}", " ");

            return str;
        }

        public DateTime Date { get; private set; }
        public string Description { get; private set; }

        public override string ToString()
        {
            return Date.ToString("g") + " - " + Description;
        }
    }
}
