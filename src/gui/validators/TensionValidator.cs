using System.Windows.Controls;
using MKB2.src.gui.converter;
using System.Globalization;

namespace MKB2.src.gui.validators {
    /// <summary>
    /// Only checks that the text parses; there is no range limit, and empty input passes.
    /// </summary>
    class TensionValidator : ValidationRule {

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            ValidationResult myResult = new ValidationResult(true, null);
            string stringVal = (string) value;
            double tmpValue = 0;

            // first try to convert the string to double
            // then use this double to validate > 0
            if (!(new LocalizedStringDoubleConverter().ConvertToDouble(stringVal, out tmpValue))) {
                // don't throw exception yet if lenght > 0
                if (stringVal.Length > 0) {
                    // The Page1/Error/Tension node must exist in the localization document or this
                    // throws.
                    myResult = new ValidationResult(false, Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/Error/Tension").InnerText);
                }
            }
            
            return myResult;
        }
    }
}
