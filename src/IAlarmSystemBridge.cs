/*
 * Connects to, disconnects from and sends commands to an alarm system, with commands passed as raw
 * UInt64 values. ConnectionState changes are reported through INotifyPropertyChanged.
 */
using System;
using System.Threading.Tasks;

namespace MagnuM
{
    public interface IAlarmSystemBridge : System.ComponentModel.INotifyPropertyChanged
    {
        Task UpdateNaviInfo();
        Task ConnectAsync();
        Task DisconnectAsync();
        Task ExecuteCommandAsync(UInt64 command);

        EAlarmSystemConnectionState ConnectionState
        { get; }
    }
}
