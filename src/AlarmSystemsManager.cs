/*
 * Keeps the saved alarm systems and the app settings, loads and saves them through IStorage, and
 * runs one connection at a time. BeginConnect builds an AlarmSystem and asks for a missing
 * personal code through a modal page. Connect then creates the bridge for the model, awaits it
 * behind the waiting animation and, on success, changes the main page through MessagingCenter. The
 * field m_bridge marks the current attempt: BeginDisconnect or a newer connect replaces it, and a
 * Connect that finds it changed after its await stops quietly.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MagnuM.Core.AlarmSystemsManager))]

namespace MagnuM.Core
{
    /// <summary>
    /// Holds the saved systems and the app settings, and connects one system at a time through
    /// the bridge of its model.
    /// </summary>
    public class AlarmSystemsManager : IAlarmSystemsManager
    {
        /// <summary>
        /// The bridge of the connection being made or held, or null when there is none. Connect
        /// compares it with its own bridge after awaiting, so replacing or clearing it is what
        /// cancels an attempt in progress.
        /// </summary>
        private IAlarmSystemBridge m_bridge;
        private IAlarmSystem _ConnectedAlarmSystem;
        private EAlarmSystemManagerState _State;

        public AlarmSystemsManager()
        {
            AlarmSystems = new ObservableCollection<AlarmSystemInfo>();
            AppSettings = new AppSettings();
        }

        public ObservableCollection<AlarmSystemInfo> AlarmSystems { get; private set; }

        public AppSettings AppSettings { get; private set; }

        public IAlarmSystem ConnectedAlarmSystem
        {
            get { return _ConnectedAlarmSystem; }
            private set { if (_ConnectedAlarmSystem == value) return; _ConnectedAlarmSystem = value; OnPropertyChanged(); }
        }

        public EAlarmSystemManagerState State
        {
            get { return _State; }
            private set { if (_State == value) return; _State = value; OnPropertyChanged(); }
        }

        public async Task ReloadDataAsync()
        {
            var storage = DependencyService.Get<IStorage>();
            await storage.LoadDataAsync();
            // A new collection instance is assigned and no PropertyChanged is raised for
            // AlarmSystems, so anything still holding the previous instance keeps the previous
            // items.
            AlarmSystems = new ObservableCollection<AlarmSystemInfo>(storage.Data.AlarmSystems);
            AppSettings.SetData(storage.Data.AppSettings);
        }

        /// <summary>
        /// Writes the systems and settings; a personal code is written only while SavePassword
        /// is on.
        /// </summary>
        public async Task SaveDataAsync()
        {
            var storage = DependencyService.Get<IStorage>();
            // Each entry is copied into a new AlarmSystemInfo, so dropping PersonalCode for
            // storage leaves the code on the in-memory entry for the current session.
            storage.Data.AlarmSystems = AlarmSystems.Select(info => new AlarmSystemInfo(info.SystemId, info.Model)
            {
                Name = info.Name,
                SecretCode = info.SecretCode,
                PersonalCode = AppSettings.SavePassword ? info.PersonalCode : null,
            }).ToList();
            storage.Data.AppSettings = AppSettings;
            await storage.SaveDataAsync();
        }

        /// <summary>
        /// A real system with no personal code asks for it first; then the system connects
        /// behind the loading dialog.
        /// </summary>
        public void BeginConnect(AlarmSystemInfo info)
        {
            var storage = DependencyService.Get<IStorage>();
            var system = new AlarmSystem(info)
            {
                LastPoint = new GpsPoint(),
                UserNavi = storage.LoadValue<UserNavi>(NaviService.NaviUserKey) ?? new UserNavi(string.Empty, string.Empty),
            };

            // Demo systems never ask for a code; a real one asks only when its code is null or
            // empty, for example after it was saved with SavePassword off.
            if (!info.IsDemo && string.IsNullOrEmpty(info.PersonalCode))
            {
                var codePage = new EnterPersonalCodePage(system);
                codePage.CodeEntered += (sys, code) =>
                {
                    // Written onto the same info object that sits in AlarmSystems, so the save in
                    // Connect stores it when SavePassword is on.
                    info.PersonalCode = code;
                    Connect(system);
                };
                codePage.Closed += page => page.Navigation.PopModalAsync();
                codePage.BackButtonPressedEvent += page => page.Navigation.PopModalAsync();
                MessagingCenter.Send<object, ShowModalPageMessage>(this, ShowModalPageMessage.Name, new ShowModalPageMessage(codePage));
                return;
            }

            Connect(system);
        }

        /// <summary>
        /// This is async void and runs fire-and-forget from BeginConnect. A failed ConnectAsync is
        /// only logged and is judged afterwards by ConnectionState.
        /// </summary>
        private async void Connect(IAlarmSystem system)
        {
            MessagingCenter.Send<object, ChangeWaitingAnimationMessage>(this, ChangeWaitingAnimationMessage.Name, new ChangeWaitingAnimationMessage(true));

            var bridge = CreateBridge(system);
            m_bridge = bridge;
            try
            {
                await bridge.ConnectAsync();
            }
            catch (Exception ex)
            {
                AppTrace.Error("AlarmSystemsManager: connect failed: " + ex.Message);
            }

            MessagingCenter.Send<object, ChangeWaitingAnimationMessage>(this, ChangeWaitingAnimationMessage.Name, new ChangeWaitingAnimationMessage(false));

            // Cancelled from the loading dialog, or replaced by another connect meanwhile.
            if (m_bridge != bridge)
                return;

            // Saves even when the connection failed, so a personal code just entered is kept if
            // SavePassword is on; demo systems are never saved here.
            if (!system.Info.IsDemo)
                await SaveDataAsync();

            if (bridge.ConnectionState != EAlarmSystemConnectionState.Connected)
            {
                // NoClient is reported as a wrong code. Every other state that is not Connected,
                // including one left by a thrown exception, is reported as a server error.
                var body = bridge.ConnectionState == EAlarmSystemConnectionState.NoClient
                    ? AppResources.ErrorWrongCode
                    : AppResources.ErrorCoonectionServer;
                m_bridge = null;
                await CallQuietlyAsync(bridge.DisconnectAsync, "disconnect");
                MessagingCenter.Send<object, AlertPageMessage>(this, AlertPageMessage.Name, new AlertPageMessage(AppResources.Error, body, "OK"));
                return;
            }

            // Subscribed only after success, so the handler never sees the states of the first
            // connect; BeginDisconnect removes it again.
            bridge.PropertyChanged += OnBridgePropertyChanged;
            ConnectedAlarmSystem = system;
            State = EAlarmSystemManagerState.Connected;
            // The tracking server's data comes when it comes; without it the connection stays.
            _ = CallQuietlyAsync(bridge.UpdateNaviInfo, "tracking info");

            MessagingCenter.Send<object, ChangeMainPageMessage>(this, ChangeMainPageMessage.Name, new ChangeMainPageMessage(new ManipulationPage(system)));
            MessagingCenter.Send<object, GoToAppSectionMessage>(this, GoToAppSectionMessage.Name, new GoToAppSectionMessage(AppSection.MainManipulation));
        }

        /// <summary>
        /// MB250 gets the bike bridge and every other model the moto one; within each, IsDemo picks
        /// the demo variant.
        /// </summary>
        private static IAlarmSystemBridge CreateBridge(IAlarmSystem system)
        {
            if (system.Info.Model == EAlarmSystemModel.MB250)
            {
                if (system.Info.IsDemo)
                    return new DemoBikeAlarmSystemBridge(system);
                return new BikeAlarmSystemBridge(system);
            }

            if (system.Info.IsDemo)
                return new DemoMotoAlarmSystemBridge(system);
            return new MotoAlarmSystemBridge(system);
        }

        /// <summary>
        /// Connected maps to Connected, and Connecting, which only arrives after a first success,
        /// is shown as Reconnected. Any other state, NoClient included, becomes Disconnected, and
        /// other property names are ignored.
        /// </summary>
        private void OnBridgePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IAlarmSystemBridge.ConnectionState))
                return;

            var connectionState = ((IAlarmSystemBridge)sender).ConnectionState;
            if (connectionState == EAlarmSystemConnectionState.Connected)
                State = EAlarmSystemManagerState.Connected;
            else if (connectionState == EAlarmSystemConnectionState.Connecting)
                State = EAlarmSystemManagerState.Reconnected;
            else
                State = EAlarmSystemManagerState.Disconnected;
        }

        /// <summary>
        /// With no bridge it still clears ConnectedAlarmSystem, sets Disconnected and goes to the
        /// systems list. During a connect it disconnects that attempt's bridge, and Connect then
        /// sees m_bridge changed and returns without navigating.
        /// </summary>
        public async void BeginDisconnect()
        {
            var bridge = m_bridge;
            m_bridge = null;
            if (bridge != null)
            {
                // Unsubscribed before disconnecting so the bridge's own state changes do not set
                // State; Disconnected is set below instead.
                bridge.PropertyChanged -= OnBridgePropertyChanged;
                await CallQuietlyAsync(bridge.DisconnectAsync, "disconnect");
            }

            ConnectedAlarmSystem = null;
            State = EAlarmSystemManagerState.Disconnected;
            MessagingCenter.Send<object, GoToAppSectionMessage>(this, GoToAppSectionMessage.Name, new GoToAppSectionMessage(AppSection.AlarmSystemsList));
        }

        /// <summary>
        /// A bridge call whose failure is only logged.
        /// </summary>
        private static async Task CallQuietlyAsync(Func<Task> call, string what)
        {
            try
            {
                await call();
            }
            catch (Exception ex)
            {
                // Logged with its label, for example "AlarmSystemsManager: disconnect failed: "
                // plus the message; the returned task then completes normally.
                AppTrace.Warning("AlarmSystemsManager: " + what + " failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Does nothing when no bridge is set. An enum command passes its underlying value, so a
        /// member equal to 5 becomes 5UL, while a negative value makes Convert.ToUInt64 throw
        /// OverflowException.
        /// </summary>
        public async Task ExecuteCommandAsync<T>(T command) where T : struct
        {
            var bridge = m_bridge;
            if (bridge != null)
                await bridge.ExecuteCommandAsync(Convert.ToUInt64(command));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
