/*
 * Turns an enum value into display text by looking up an element named after the value in the
 * localization XML document, under the node named by XPath.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MKB2.src.gui.converter {
    public class EnumToLocalizedStringConverter : IValueConverter {

        public EnumToLocalizedStringConverter() {
            XPath = null;
        }

        public string XPath { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (XPath == null) {
                throw new ArgumentException("XPath must be set");
            }
            String enumToString = value.ToString();
            // For example, with XPath set to Colors and the value Red, the provider's XPath plus
            // /Colors/Red is queried; if no node matches, InnerText is read from null and throws.
            String completePath = Localization.Instance.DataProvider.XPath + "/" + XPath + "/" + enumToString;
            return Localization.Instance.DataProvider.Document.SelectSingleNode(completePath).InnerText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
