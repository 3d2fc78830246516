/*
 * Observable state of one alarm system: its info, a raw state word, battery, balance and signal
 * levels, history and events, phones and sensors, connection state and GPS data. Changes are
 * raised through INotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MagnuM
{
    public interface IAlarmSystem : System.ComponentModel.INotifyPropertyChanged
    {
        AlarmSystemInfo Info { get; }
	    /// <summary>
	    /// Held as a raw UInt64 rather than as one enum. The ulong flag enums EMotoState and
	    /// EBikeState can be cast to it and back.
	    /// </summary>
	    UInt64 State { get; set; }
	    int BatteryLevel { get; set; }
	    float BatteryVoltage { get; set; }
	    float BalanceLevel { get; set; }
	    float GsmLevel { get; set; }
	    float GpsLevel { get; set; }
	    DateTime LastUpdate { get; set; }
	    ObservableCollection<BaseHistoryItem> History { get; }
	    ObservableCollection<AlarmSystemEvent> Events { get; set; }
	    IReadOnlyList<BasePhoneItem> Phones { get; }
	    IReadOnlyList<BaseSensorItem> Sensors { get; }
	    EAlarmSystemConnectionState ConnectionState { get; set; }
	    GpsPoint LastPoint { get; set; }
	    IReadOnlyList<GpsPoint> Track { get; set; }
	    UserNavi UserNavi { get; set; }
    }
}
