/*
 * Connects to a tracker with a login and password, and exposes its TrackerState and last update
 * time.
 */
using System;
using System.Threading.Tasks;

namespace MagnuM
{
    public interface ITrackerService : System.ComponentModel.INotifyPropertyChanged
    {
		DateTime LastUpdate { get; }

		TrackerState State { get; }

		Task ConnectAsync(string login, string password);
		Task DisconnectAsync();
    }
}
