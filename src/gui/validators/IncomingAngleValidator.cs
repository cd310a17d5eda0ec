/*
 * Accepts empty text or text that LocalizedStringDoubleConverter parses to an angle from 0 to 360
 * inclusive. Anything else fails with the localized IncomingAngle message.
 */
using System.Windows.Controls;
using MKB2.src.gui.converter;
using System.Globalization;

namespace MKB2.src.gui.validators {
    public class IncomingAngleValidator : ValidationRule {

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            bool result = true;
            // A bound value that is not a string makes this cast throw instead of failing
            // validation.
            string stringVal = (string) value;
            double tmpValue = 0;

            // first try to convert the string to double
            // then use this double to validate > 0
            if (new LocalizedStringDoubleConverter().ConvertToDouble(stringVal, out tmpValue)) {
                // stops on limits
                if (tmpValue > 360 || tmpValue < 0) {
                    // Both ends are included, so 0 and 360 pass while -1 and 360.5 fail.
                    result = false;
                }
            }
            // don't throw exception yet if lenght > 0
            else if (stringVal.Length > 0) {
                // Empty text never reaches this failure, so it counts as valid.
                result = false;
            }

            ValidationResult myResult;
            if (result) {
                myResult = new ValidationResult(true, null);
            }
            else {
                myResult = new ValidationResult(false, Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/Error/IncomingAngle").InnerText);
            }

            return myResult;
        }
    }
}
