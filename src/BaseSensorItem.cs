/*
 * Models one adjustable sensor for binding. The constructor fixes range and unit from the group
 * type, and the Level setter rounds each value to the device's precision before notifying both
 * Level and LevelWithUnit. IsEnabled starts true and notifies only on change.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MagnuM
{
    /// <summary>
    /// One sensor of a system: whether it is on, and its level within the group's range.
    /// </summary>
    public class BaseSensorItem : INotifyPropertyChanged
    {
        private bool _IsEnabled = true;
        private double _Level;

        public BaseSensorItem(ESensorGroupType groupType, ESensorZone zone, bool canChangeEnabledState)
        {
            GroupType = groupType;
            Zone = zone;
            CanChangeEnabledState = canChangeEnabledState;

            // Kick levels are the device's steps, tilt is in degrees, moving is in kilometres.
            switch (groupType)
            {
                case ESensorGroupType.Tilt:
                    Minimum = 1;
                    Maximum = 90;
                    Unit = "°";
                    break;
                case ESensorGroupType.Moving:
                    Minimum = 0.1;
                    Maximum = 5;
                    Unit = "km";
                    break;
                default:
                    Minimum = 0;
                    Maximum = 31;
                    Unit = string.Empty;
                    break;
            }
            // Set on the field, so the start value raises no notification and skips rounding; a
            // Moving sensor starts at 0.1, a Tilt one at 1.
            _Level = Minimum;
        }

        public ESensorGroupType GroupType { get; private set; }
        public ESensorZone Zone { get; private set; }
        public bool CanChangeEnabledState { get; private set; }
        public double Minimum { get; private set; }
        public double Maximum { get; private set; }
        public string Unit { get; private set; }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { if (_IsEnabled == value) return; _IsEnabled = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Kept to the device's precision: whole steps and degrees, kilometres to two places.
        /// </summary>
        public double Level
        {
            get { return _Level; }
            set
            {
                // Math.Round rounds halves to even, so a Tilt value of 45.5 becomes 46 and 44.5
                // becomes 44, and a Moving 1.237 becomes 1.24. Values outside Minimum and Maximum
                // are stored as given.
                var level = Math.Round(value, GroupType == ESensorGroupType.Moving ? 2 : 0);
                // Compared after rounding, so setting 10.2 on a level of 10 changes nothing and
                // raises no event.
                if (_Level == level) return;
                _Level = level;
                OnPropertyChanged();
                OnPropertyChanged(nameof(LevelWithUnit));
            }
        }

        public string LevelWithUnit
        {
            // The number is formatted in the current culture, so 0.5 km reads "0.5km" or "0,5km";
            // kick levels have no unit and read like "12".
            get { return Level + Unit; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
