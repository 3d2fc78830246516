/*
 * Turns a history entry's EHistoryType into the localized title shown in its list row, and is used
 * one-way by the title label in HistoryListViewCell. Each known member maps to an AppResources
 * string. A member with no case keeps its enum member name as the title.
 */
using System;
using Xamarin.Forms;
using System.Globalization;
using MagnuM.Core;

namespace MagnuM
{
    public class HistoryTypeToTitleConverter : IValueConverter
    {
        public HistoryTypeToTitleConverter()
        {
        }

        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is the fallback title for members the switch does not cover. Enum.GetName
            // returns null for a value that is not a defined member and throws if value is null.
            // So a null input fails here, before the cast below.
            var title = Enum.GetName(typeof(EHistoryType), value);

            // The cast expects value to be a boxed EHistoryType, which is what the "Type" binding
            // in HistoryListViewCell passes. A value of another type throws InvalidCastException.
            switch ((EHistoryType)value)
            {
                case EHistoryType.Kick:
                    {
                        // Resource names do not always match member names: Kick maps to
                        // KickSensor.
                        title = AppResources.KickSensor;
                        break;
                    }
                case EHistoryType.Skew:
                    {
                        // Skew is shown with the TiltSensor text, not a resource named after Skew.
                        title = AppResources.TiltSensor;
                        break;
                    }
                case EHistoryType.Movement:
                    {
                        // Movement and Move are separate members with separate texts:
                        // MovementSensor here, and MovingSensor below.
                        title = AppResources.MovementSensor;
                        break;
                    }
                case EHistoryType.Move:
                    {
                        title = AppResources.MovingSensor;
                        break;
                    }
                case EHistoryType.Cofr_1:
                    {
                        title = AppResources.Cofr_1;
                        break;
                    }
                case EHistoryType.Cofr_2:
                    {
                        title = AppResources.Cofr_2;
                        break;
                    }
                case EHistoryType.Step:
                    {
                        // Step and Ahj use resources with a "Sensor" prefix: SensorStep, and
                        // SensorAhj below.
                        title = AppResources.SensorStep;
                        break;
                    }
                case EHistoryType.Ignition:
                    {
                        title = AppResources.Ignition;
                        break;
                    }
                case EHistoryType.AccOff:
                    {
                        title = AppResources.AccOff;
                        break;
                    }
                case EHistoryType.GSMproblem:
                    {
                        // The casing differs between the member and the resource: GSMproblem maps
                        // to GSMProblems.
                        title = AppResources.GSMProblems;
                        break;
                    }
                case EHistoryType.ProtectionOff:
                    {
                        title = AppResources.ProtectionOff;
                        break;
                    }
                case EHistoryType.AlarmDistantion:
                    {
                        title = AppResources.AlarmDistantion;
                        break;
                    }
                case EHistoryType.Ahj:
                    {
                        title = AppResources.SensorAhj;
                        break;
                    }
                case EHistoryType.PositionChanged:
                    {
                        title = AppResources.PositionChanged;
                        break;
                    }
                case EHistoryType.AccLow:
                    {
                        title = AppResources.AccLow;
                        break;
                    }
                case EHistoryType.AccOn:
                    {
                        title = AppResources.AccOn;
                        break;
                    }
                case EHistoryType.Code:
                    {
                        title = AppResources.Code;
                        break;
                    }
                case EHistoryType.Brake:
                    {
                        title = AppResources.Brake;
                        break;
                    }
            }

            // The result is either the localized string or, for an unmatched member, its enum
            // name. For example, Brake returns AppResources.Brake.
            return title;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no text-to-type conversion; the title binding is one-way.
            throw new NotImplementedException();
        }

        #endregion
    }
}
