/*
 * Accepts empty text or text that LocalizedStringDoubleConverter parses to a number from 0.1 to
 * 2.5 inclusive. Out-of-range numbers and unparseable non-empty text fail with the localized
 * Busbox message.
 */
using System.Windows.Controls;
using MKB2.src.gui.converter;
using System.Globalization;

namespace MKB2.src.gui.validators {
    public class BusboxValidator : ValidationRule {

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            bool result = true;
            string stringVal = (string) value;
            double tmpValue = 0;

            // first try to convert the string to double
            // then use this double to validate > 0
            if (new LocalizedStringDoubleConverter().ConvertToDouble(stringVal, out tmpValue)) {
                // stops on limits
                if (tmpValue > 2.5 || tmpValue < 0.1) {
                    // Both bounds are inclusive: 0.1 and 2.5 pass, while 0.09 and 2.6 fail.
                    result = false;
                }
            }
            // don't throw exception yet if lenght > 0
            else if (stringVal.Length > 0) {
                // Only non-empty text that cannot be parsed reaches this failure, so empty text
                // counts as valid.
                result = false;
            }
            ValidationResult myResult;
            if (result) {
                myResult = new ValidationResult(true, null);
            }
            else {
                myResult = new ValidationResult(false, Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/Error/Busbox").InnerText);
            }
            return myResult;
        }
    }
}
