using System;
using System.Windows.Data;
using System.Globalization;

namespace MKB2.src.gui.converter {
    /// <summary>
    /// Checks a radio button while the bound enum equals the parameter; checking it writes the
    /// parameter back, unchecking writes nothing.
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return (bool) value ? parameter : Binding.DoNothing;
        }
    }
}
