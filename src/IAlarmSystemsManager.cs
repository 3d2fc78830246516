/*
 * Holds the list of known alarm systems and the app settings. It starts connecting or
 * disconnecting one system, exposes the connected system and the manager state, and saves or
 * reloads data.
 */
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace MagnuM
{
    public interface IAlarmSystemsManager : System.ComponentModel.INotifyPropertyChanged
    {
        ObservableCollection<AlarmSystemInfo> AlarmSystems { get; }

        AppSettings AppSettings { get; }

        IAlarmSystem ConnectedAlarmSystem { get; }
        EAlarmSystemManagerState State { get; }

        void BeginConnect(AlarmSystemInfo info);

        void BeginDisconnect();

        Task SaveDataAsync();

        Task ReloadDataAsync();

        /// <summary>
        /// Any struct is accepted, so enum commands such as EMotoCommands can be passed without a
        /// cast.
        /// </summary>
        Task ExecuteCommandAsync<T>(T command) where T : struct;
    }
}
