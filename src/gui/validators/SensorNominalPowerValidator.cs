/*
 * Requires text that LocalizedStringDoubleConverter parses to a number strictly greater than 0.
 * Unlike the range checks in the other validators, empty or unparseable text also fails here, with
 * the localized SensorNominalPower message.
 */
using System.Windows.Controls;
using MKB2.src.gui.converter;
using System.Globalization;

namespace MKB2.src.gui.validators {
    public class SensorNominalPowerValidator : ValidationRule {

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            bool result = true;
            string stringVal = (string) value;
            double tmpValue = 0;

            // first try to convert the string to double
            // then use this double to validate > 0
            if (new LocalizedStringDoubleConverter().ConvertToDouble(stringVal, out tmpValue)) {
                // stops on limits
                if (tmpValue <= 0) {
                    // Zero itself fails, so 0 is rejected while 0.001 passes.
                    result = false;
                }
            }
            else {
                // Empty text is not exempt here, so a cleared field shows the error at once.
                result = false;
            }

            ValidationResult myResult;
            if (result) {
                myResult = new ValidationResult(true, null);
            }
            else {
                myResult = new ValidationResult(false, Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/Error/SensorNominalPower").InnerText);
            }
            return myResult;
        }
    }
}
