/*
 * Maps a double to the square root of value / 0.02, and back via 0.02·v². For example, 0.5 becomes
 * 25 and then 5, and 5 converts back to 0.02·25 = 0.5.
 */
using System;
using System.Windows.Data;

namespace PixelTuner.Converters
{
	[ValueConversion(typeof(double), typeof(double))]
	public class LogConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double paramValue = (double)value / 0.02;
			return Math.Sqrt(paramValue);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double paramValue = (double)value;

			// Zero and negative inputs give 0.
			if ((double)value > 0)
				return 0.02 * paramValue * paramValue;
			else
				return 0d;
		}
	}
}
