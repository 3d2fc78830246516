/*
 * Holds the live, bindable state of one alarm system unit: battery, balance, signal levels,
 * position, track, history, events and the phone and sensor slots of its model. The constructor
 * keeps the given info, creates empty History and Events collections, then builds the phone and
 * sensor slot lists once from info.Model. Each notifying setter returns early on an unchanged
 * value (floats within 0.1) and otherwise stores it and raises PropertyChanged, so bound views
 * refresh only on a real change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MagnuM
{
    public class AlarmSystem : IAlarmSystem, INotifyPropertyChanged
    {
        /// <summary>
        /// info must not be null, since its Model is read at once; the init methods are virtual, so
        /// a derived override runs before the derived constructor body and must not rely on fields
        /// it sets.
        /// </summary>
        public AlarmSystem(AlarmSystemInfo info)
        {
            Info = info;

            // History has a private setter, so this instance stays for the object's life; Events
            // can be replaced from outside without any PropertyChanged being raised.
            History = new ObservableCollection<BaseHistoryItem>();
            Events = new ObservableCollection<AlarmSystemEvent>();

            InitPhonesList(info.Model);
            InitSensorsList(info.Model);
        }

        #region IAlarmSystem

        public AlarmSystemInfo Info { get; private set; }

        /// <summary>
        /// UserNavi and ConnectionState are plain auto-properties and never raise PropertyChanged.
        /// </summary>
        public UserNavi UserNavi { get; set; }

        public ulong State
        {
            get { return _State; }
            set
            {
                if (_State == value)
                    return;
                _State = value;
                OnPropertyChanged();
            }
        }
        private ulong _State;

        public int BatteryLevel
        {
            get { return _BatteryLevel; }
            set
            {
                if (_BatteryLevel == value)
                    return;
                _BatteryLevel = value;
                OnPropertyChanged();
            }
        }
        private int _BatteryLevel;

        public float BatteryVoltage
        {
            get { return _BatteryVoltage; }
            set
            {
                // Changes under 0.1 are dropped and the stored value stays put, so slow drift is
                // caught only once it adds up: from 12.00, readings 12.04 and 12.08 are ignored,
                // and 12.12 is stored and raised.
                if (Math.Abs(_BatteryVoltage - value) < 0.1)
                    return;
                _BatteryVoltage = value;
                OnPropertyChanged();
            }
        }
        private float _BatteryVoltage;

        public float BalanceLevel
        {
            get { return _BalanceLevel; }
            set
            {
                if (Math.Abs(_BalanceLevel - value) < 0.1)
                    return;
                _BalanceLevel = value;
                OnPropertyChanged();
            }
        }
        private float _BalanceLevel;

        public float GsmLevel
        {
            get { return _GsmLevel; }
            set
            {
                if (Math.Abs(_GsmLevel - value) < 0.1)
                    return;
                _GsmLevel = value;
                OnPropertyChanged();
            }
        }
        private float _GsmLevel;

        public float GpsLevel
        {
            get { return _GpsLevel; }
            set
            {
                if (Math.Abs(_GpsLevel - value) < 0.1)
                {
                    return;
                }
                _GpsLevel = value;
                OnPropertyChanged();
            }
        }
        private float _GpsLevel;

        public GpsPoint LastPoint
        {
            get { return _LastPoint; }
            set
            {
                if (_LastPoint == value)
                    return;
                _LastPoint = value;
                OnPropertyChanged();
            }
        }
        private GpsPoint _LastPoint;

        public DateTime LastUpdate
        {
            get { return _LastUpdate; }
            set
            {
                if (_LastUpdate == value)
                    return;
                _LastUpdate = value;
                OnPropertyChanged();
            }
        }
        private DateTime _LastUpdate;

        public IReadOnlyList<GpsPoint> Track
        {
            get { return _Track; }
            set
            {
                // Compares list references only, so changing the same list's items or assigning
                // the same instance again raises nothing; assign a new list to notify.
                if (_Track == value)
                    return;
                _Track = value;
                OnPropertyChanged();
            }
        }
        private IReadOnlyList<GpsPoint> _Track;

        public ObservableCollection<BaseHistoryItem> History { get; private set; }

        public ObservableCollection<AlarmSystemEvent> Events { get; set; }

        public IReadOnlyList<BasePhoneItem> Phones { get; private set; }

        public IReadOnlyList<BaseSensorItem> Sensors { get; private set; }

        public EAlarmSystemConnectionState ConnectionState { get; set; }
        #endregion IAlarmSystem

        #region Phones and sensors

        protected virtual void InitPhonesList(EAlarmSystemModel model)
        {
            var phones = new List<BasePhoneItem>();

            if (model == EAlarmSystemModel.MM350)
            {
                // Seven slots, grouped three per type with numbers 1 to 3 from i % 3 + 1: i = 4
                // gives SMSNotification slot 2, i = 6 gives Services slot 1.
                for (int i = 0; i < 7; i++)
                {
                    EPhoneGroupType type = EPhoneGroupType.VoiceNotification;
                    if (i >= 3 && i <= 5)
                        type = EPhoneGroupType.SMSNotification;
                    else if (i >= 6 && i <= 8)
                        type = EPhoneGroupType.Services;
                    else if (i >= 9)
                        type = EPhoneGroupType.GSMChannelControl;
                    phones.Add(new BasePhoneItem(type, i % 3 + 1));

                }
            }
            else if (model == EAlarmSystemModel.MB250)
            {
                // MB250 gets four fixed slots; any other model leaves the list empty.
                phones.Add(new BasePhoneItem(EPhoneGroupType.AdminNumber, 1));
                phones.Add(new BasePhoneItem(EPhoneGroupType.SMSNotification, 1));
                phones.Add(new BasePhoneItem(EPhoneGroupType.SMSNotification, 2));
                phones.Add(new BasePhoneItem(EPhoneGroupType.CheckBalanceNumber, 1));
            }

            // Exposed through IReadOnlyList, so callers cannot add or remove slots.
            Phones = phones;
        }

        protected virtual void InitSensorsList(EAlarmSystemModel model)
        {
            var sensors = new List<BaseSensorItem>();

            // MM350 gets five sensors; MB250 and any other model get an empty list.
            if (model == EAlarmSystemModel.MM350)
            {
                sensors.Add(new BaseSensorItem(ESensorGroupType.Kick, ESensorZone.Main, true));
                sensors.Add(new BaseSensorItem(ESensorGroupType.Kick, ESensorZone.Warning, true));
                sensors.Add(new BaseSensorItem(ESensorGroupType.Moving, ESensorZone.Main, true));

                sensors.Add(new BaseSensorItem(ESensorGroupType.Tilt, ESensorZone.Main, true));
                sensors.Add(new BaseSensorItem(ESensorGroupType.Tilt, ESensorZone.Warning, true));
            }
            else if (model == EAlarmSystemModel.MB250)
            {
            }

            Sensors = sensors;
        }

        #endregion Phones and sensors

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter calls this with no
        /// argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
