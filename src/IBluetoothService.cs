/*
 * Scans for Bluetooth devices and keeps paired and discovered lists. It connects to one device,
 * sends string messages through SendMessageAsync and raises MessageReceived for incoming strings.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace MagnuM
{
    public interface IBluetoothService : System.ComponentModel.INotifyPropertyChanged
    {
		IBluetoothDevice ConnectedDevice { get; }

		EBServiceState State { get; }

        ObservableCollection<IBluetoothDevice> PairedDevices { get; }

		ObservableCollection<IBluetoothDevice> DiscoveredDevices { get; }

		void StartScaning();

		Task ConnectAsync(IBluetoothDevice device);

        Task DisconnectAsync();

        Task SendMessageAsync(string msg);

        event EventHandler<string> MessageReceived;
    }
}
