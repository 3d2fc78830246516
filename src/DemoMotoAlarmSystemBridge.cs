/*
 * Simulates a motorcycle alarm connection without any device. ConnectAsync fills the injected
 * IAlarmSystem with four placeholder history entries, random levels, a fixed GPS point and one
 * event, then reports Connected after a short pause. ExecuteCommandAsync waits 200 ms and turns
 * EMotoState flags on or off on that same system object. The bridge keeps its own ConnectionState
 * and raises PropertyChanged when it changes.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace MagnuM
{ 
    public class DemoMotoAlarmSystemBridge : IAlarmSystemBridge, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared system object that every method here reads and writes; no null check is made, so
        /// a null argument fails at the first member access.
        /// </summary>
        private IAlarmSystem m_system;

        public DemoMotoAlarmSystemBridge(IAlarmSystem system)
        {
            m_system = system;
        }

        /// <summary>
        /// Connecting is raised before any data is filled in, and Connected only at the end.
        /// </summary>
        public async Task ConnectAsync()
        {
            ConnectionState = EAlarmSystemConnectionState.Connecting;

            // Clearing first keeps the history at exactly four entries on repeated connects.
            m_system.History.Clear();
            m_system.History.Add(new BaseHistoryItem(EHistoryType.Undefined));
            m_system.History.Add(new BaseHistoryItem(EHistoryType.Undefined));
            m_system.History.Add(new BaseHistoryItem(EHistoryType.Undefined));
            m_system.History.Add(new BaseHistoryItem(EHistoryType.Undefined));

            // Next has an exclusive upper bound, so balance is 1 to 148, battery and GPS 0 to 99,
            // GSM 0 to 98 and voltage 1 to 4.
            m_system.BalanceLevel = new Random().Next(1, 149);
            m_system.BatteryLevel = new Random().Next(0, 100);
            m_system.GpsLevel = new Random().Next(0, 100);
            m_system.GsmLevel = new Random().Next(0, 99);
           
            m_system.BatteryVoltage = new Random().Next(1, 5);
           

            m_system.LastUpdate = DateTime.Now;
            m_system.LastPoint = new GpsPoint { Date = DateTime.Now, Latitude = 48.5136325, Longitude = 34.5959727 };

            // UpdateNaviInfo contains no await, so it completes synchronously here.
            await UpdateNaviInfo();

            await Task.Delay(200);
            ConnectionState = EAlarmSystemConnectionState.Connected;
        }



        /// <summary>
        /// Replaces the event list with a single entry stamped one hour before the current time.
        /// </summary>
        public async Task UpdateNaviInfo()
        {
            m_system.Events.Clear();
            m_system.Events.Add(new AlarmSystemEvent(DateTime.Now.AddHours(-1), "Power On"));
        }

        public async Task ExecuteCommandAsync(ulong command)
        {
            await Task.Delay(200);

            // The number is cast without validation; a value matching no case falls through the
            // switch and changes nothing after the delay.
            EMotoCommands cmd = (EMotoCommands)command;
            switch (cmd)
            {
                case EMotoCommands.ProtectionOn:
                    {
                        // Only the two protection commands also set the system's own
                        // ConnectionState, which is a separate value from this bridge's
                        // ConnectionState.
                        m_system.ConnectionState = EAlarmSystemConnectionState.Connected;
                        m_system.StateOn<EMotoState>(EMotoState.Protection);
                        break;
                    }
                case EMotoCommands.ProtectionOff:
                    {
                        m_system.ConnectionState = EAlarmSystemConnectionState.Connected;
                        // The flag is cleared only when it is currently set.
                        if (m_system.StateIs<EMotoState>(EMotoState.Protection))
                            m_system.StateOff<EMotoState>(EMotoState.Protection);
                        break;
                    }
                case EMotoCommands.CancelAutoSetProtection:
                    {
                        m_system.StateOff<EMotoState>(EMotoState.AutoSetProtection);
                        break;
                    }
                case EMotoCommands.AlarmOn:
                    {
                        m_system.StateOn<EMotoState>(EMotoState.Alarm);
                        break;
                    }
                case EMotoCommands.AlarmOff:
                    {
                        m_system.StateOff<EMotoState>(EMotoState.Alarm);
                        break;
                    }
                case EMotoCommands.UnblockEngine:
                    {
                        // UnblockEngine clears the EngineBlocked flag and BlockEngine sets it.
                        m_system.StateOff<EMotoState>(EMotoState.EngineBlocked);
                        break;
                    }
                case EMotoCommands.BlockEngine:
                    {
                        m_system.StateOn<EMotoState>(EMotoState.EngineBlocked);
                        break;
                    }
                case EMotoCommands.AdditionalChannel_1_on:
                    {
                        m_system.StateOn<EMotoState>(EMotoState.AdditionalChannel_1);
                        break;
                    }
                case EMotoCommands.AdditionalChannel_1_off:
                    {
                        m_system.StateOff<EMotoState>(EMotoState.AdditionalChannel_1);
                        break;
                    }
                case EMotoCommands.AdditionalChannel_2_on:
                    {
                        m_system.StateOn<EMotoState>(EMotoState.AdditionalChannel_2);
                        break;
                    }
                case EMotoCommands.AdditionalChannel_2_off:
                    {
                        m_system.StateOff<EMotoState>(EMotoState.AdditionalChannel_2);
                        break;
                    }

            }
        }

        /// <summary>
        /// Changes only the bridge's state; the data filled into the system stays as it is.
        /// </summary>
        public async Task DisconnectAsync()
        {
            ConnectionState = EAlarmSystemConnectionState.Disconected;
        }

        private EAlarmSystemConnectionState _ConnectionState;
        public EAlarmSystemConnectionState ConnectionState
        {
            get
            {
                return _ConnectionState;
            }
            private set
            {
                // Returns early on an unchanged value, so assigning the same state twice raises no
                // second event.
                if (_ConnectionState == value)
                    return;

                _ConnectionState = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// async void, so the caller cannot await it: the action runs on its own after the delay.
        /// </summary>
        private async void StartTimerAction(int delay, Action action)
        {
            await Task.Delay(delay);
            action();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies "ConnectionState" when called from that setter.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
