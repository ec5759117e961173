/*
 * One-way value converter returning whether the bound value is at least the parameter, both parsed
 * with the invariant culture; value 3 with parameter "2.5" gives true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Solrarel.Converters
{
	public class DoubleGreaterThanEqualToConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double numberToTest = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
			double comparison = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);

			return numberToTest >= comparison;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
