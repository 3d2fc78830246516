using System;
using Xamarin.Forms;
using System.Globalization;
using MagnuM.Core;

namespace MagnuM
{
    /// <summary>
    /// Maps an EHistoryType value to its localized title for the history row.
    /// </summary>
    public class HistoryTypeToTitleConverter : IValueConverter
    {
        public HistoryTypeToTitleConverter()
        {
        }

        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var type = string.Empty;

            // Fallback title is the enum member name; members without a case below keep it. A
            // value outside the enum gives null here.
            type = Enum.GetName(typeof(EHistoryType), value);

            // The cast throws if value is null or not an EHistoryType, so bindings must supply the
            // enum itself.
            switch ((EHistoryType)value)
            {
                case EHistoryType.Kick:
                    {
                        type = AppResources.KickSensor;
                        break;
                    }
                case EHistoryType.Skew:
                    {
                        type = AppResources.TiltSensor;
                        break;
                    }
                case EHistoryType.Movement:
                    {
                        type = AppResources.MovementSensor;
                        break;
                    }
                case EHistoryType.Move:
                    {
                        type = AppResources.MovingSensor;
                        break;
                    }
                case EHistoryType.Cofr_1:
                    {
                        type = AppResources.Cofr_1;
                        break;
                    }
                case EHistoryType.Cofr_2:
                    {
                        type = AppResources.Cofr_2;
                        break;
                    }
                case EHistoryType.Step:
                    {
                        type = AppResources.SensorStep;
                        break;
                    }
                case EHistoryType.Ignition:
                    {
                        type = AppResources.Ignition;
                        break;
                    }
                case EHistoryType.AccOff:
                    {
                        type = AppResources.AccOff;
                        break;
                    }
                case EHistoryType.GSMproblem:
                    {
                        type = AppResources.GSMProblems;
                        break;
                    }
                case EHistoryType.ProtectionOff:
                    {
                        type = AppResources.ProtectionOff;
                        break;
                    }
                case EHistoryType.AlarmDistantion:
                    {
                        type = AppResources.AlarmDistantion;
                        break;
                    }
                case EHistoryType.Ahj:
                    {
                        type = AppResources.SensorAhj;
                        break;
                    }
                case EHistoryType.PositionChanged:
                    {
                        type = AppResources.PositionChanged;
                        break;
                    }
                case EHistoryType.AccLow:
                    {
                        type = AppResources.AccLow;
                        break;
                    }
                case EHistoryType.AccOn:
                    {
                        type = AppResources.AccOn;
                        break;
                    }
                case EHistoryType.Code:
                    {
                        type = AppResources.Code;
                        break;
                    }
                case EHistoryType.Brake:
                    {
                        type = AppResources.Brake;
                        break;
                    }
            }

            // The result is returned as a string even though the method is typed as object.
            return type;
        }

        /// <summary>
        /// Bindings using this converter are one-way; writing back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
