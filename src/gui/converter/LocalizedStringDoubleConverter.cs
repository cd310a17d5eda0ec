/*
 * Converts between nullable doubles and culture-formatted strings for WPF bindings. It uses the
 * culture of the currently selected Localization language rather than the binding's culture
 * argument. A digit limit shapes the optional decimals when formatting and also rounds parsed
 * values. The parameter "NegativeToPositive" negates values in both directions.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Globalization;

namespace MKB2.src.gui.converter
{
	public class LocalizedStringDoubleConverter : IValueConverter
	{
		private int myMaxDigitsAfterPointCount;

		public int MaxDigitsAfterPointCount
		{
			get
			{
				return myMaxDigitsAfterPointCount;
			}

			set
			{
				// The format string is rebuilt on every set; with 3 it becomes "#,##0.###", so
				// 1234.5 prints as 1,234.5 and 0.1234 as 0.123 in en-US.
				myMaxDigitsAfterPointCount = value;

				// recompute internal format string
				StringBuilder strB = new StringBuilder();
				for (int i = 0; i < myMaxDigitsAfterPointCount; i++)
				{
					strB.Append("#");
				}
				myDigitsAfterPointFormatString = strB.ToString();
			}
		}

		private string myDigitsAfterPointFormatString;

		public LocalizedStringDoubleConverter()
			: this(15) { }
		public LocalizedStringDoubleConverter(int maxDigitsAfterPointCount)
		{
			this.MaxDigitsAfterPointCount = maxDigitsAfterPointCount;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double? val = (double?)value;
			string param = (string)parameter;

			// The parameter is compared case-insensitively, and any other parameter leaves the
			// value alone; a null value stays null after negation, so the result is null.
			if (param != null && param.ToLower() == "NegativeToPositive".ToLower())
			{
				val = -val;
			}

			return this.ConvertToString(val);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string val = (string)value;

			double doubleVal = this.ConvertToDouble(val);

			string param = (string)parameter;
			if (param != null && param.ToLower() == "NegativeToPositive".ToLower())
			{
				doubleVal = -doubleVal;
			}

			return doubleVal;
		}

		public bool ConvertToDouble(string stringValue, out double doubleValue)
		{
			bool retVal = Double.TryParse(
				stringValue,
				NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
				CultureInfo.CreateSpecificCulture(Localization.Instance.CultureString),
				out doubleValue);

			// Rounding runs even when parsing fails, where TryParse has already set doubleValue to
			// 0.
			doubleValue = Math.Round(doubleValue, this.MaxDigitsAfterPointCount);

			return retVal;
		}

		public double ConvertToDouble(string stringValue)
		{
			double value = 0.0;

			// Text that cannot be parsed, such as empty or null input, becomes 0.0.
			if (!ConvertToDouble(stringValue, out value))
			{
				value = 0.0;
			}

			return value;
		}

		public string ConvertToString(double? d)
		{
			if (!d.HasValue) return null;

			return d.Value.ToString("#,##0." + myDigitsAfterPointFormatString, CultureInfo.CreateSpecificCulture(Localization.Instance.CultureString));
		}
	}
}
