/*
 * Connects to an IAlarmSystem and returns an EProtocolConnectionState outcome. It then sends raw
 * UInt64 commands and exposes its protocol kind and current EProtocolState.
 */
using System;
using System.Threading.Tasks;

namespace MagnuM
{
    public interface IProtocol : System.ComponentModel.INotifyPropertyChanged
    {
         Task<EProtocolConnectionState> ConnectAsync(IAlarmSystem sys);

         void Disconnect();
         void Reconnect();

         Task ExecuteCommandAsync(UInt64 command);

         EProtocol Protocol { get; }
         EProtocolState State { get; }
    }
}
