using System.Windows.Controls;
using MKB2.src.gui.converter;
using System.Globalization;

namespace MKB2.src.gui.validators {
    /// <summary>
    /// Accepts angles from -360 to 0 inclusive; positive input is only accepted when
    /// ConvertPosToNeg prefixes a minus.
    /// </summary>
    public class OutgoingAngleValidator : ValidationRule {

        /// <summary>
        /// When true, the typed text is negated before parsing, so "90" is checked as -90.
        /// </summary>
        public bool ConvertPosToNeg { get; set; }

        public OutgoingAngleValidator() {
            ConvertPosToNeg = false;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            bool result = true;
            string stringVal = (string) value;
            if (ConvertPosToNeg) {
                // With this flag set, typing "-90" becomes "--90", which does not parse and is
                // rejected.
                stringVal = "-" + stringVal;
            }
            double tmpValue = 0;

            // first try to convert the string to double
            // then use this double to validate > 0
            if (new LocalizedStringDoubleConverter().ConvertToDouble(stringVal, out tmpValue)) {
                // stops on limits
                if (tmpValue > 0 || tmpValue < -360) {
                    // 0 and -360 pass; 1 and -361 fail.
                    result = false;
                }
            }
            // don't throw exception yet if lenght > 0
            else if (stringVal.Length > 0) {
                // a single minus sign is accepted while typing
                if (!(stringVal.Length == 1 && stringVal[0] == '-')) {
                    result = false;
                }
            }

            ValidationResult myResult;
            if (result) {
                myResult = new ValidationResult(true, null);
            }
            else {
                // The Page1/Error/OutgoingAngle node must exist in the localization document or
                // this throws.
                myResult = new ValidationResult(false, Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/Error/OutgoingAngle").InnerText);
            }
            return myResult;
        }
    }
}
