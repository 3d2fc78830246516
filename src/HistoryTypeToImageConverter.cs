/*
 * Gives a history row's icon binding an image name: every input maps to "alarm_off".
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace MagnuM
{
	public class HistoryTypeToImageConverter : IValueConverter
	{
		public HistoryTypeToImageConverter()
		{
		}

		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Ignores value, targetType, parameter and culture.
			return "alarm_off";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The binding is one-way only.
			throw new NotImplementedException();
		}

		#endregion
	}
}
