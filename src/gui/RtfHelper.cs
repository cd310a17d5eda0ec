/*
 * Loads an RTF template into one string when constructed, and each later call edits that string in
 * place. SetText, SetFontColorToRed and SetImage replace their placeholder wherever it occurs, and
 * RemoveText cuts out a marked block. getRtfContent returns the current text. Order matters:
 * SetFontColorToRed wraps the placeholder itself, so it must come before SetText for the same
 * placeholder. RemoveText needs both markers still present.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Media.Imaging;

namespace MKB2.src.gui
{
    /// <summary>
    /// Fills an RTF template from the program's folder: every placeholder below stands in the
    /// template as its #NAME#, and SetText replaces each of its occurrences.
    /// </summary>
    public class RtfHelper
    {
        /// <summary>
        /// Inputs, results per sensor and the angle drawing.
        /// </summary>
        public static readonly string FILE_PATH = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\resources\rtf\mkb_results.rtf";
        /// <summary>
        /// Gain calculator and, between BUSBOX_START and BUSBOX_END, the busbox calculator.
        /// </summary>
        public static readonly string FILE_PATH2 = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\resources\rtf\mkb_gain.rtf";

        public const string TENSION_LABEL = "#TENSION_LABEL#";
        public const string TENSION_VALUE = "#TENSION_VALUE#";
        public const string ROLLWEIGHT_LABEL = "#ROLLWEIGHT_LABEL#";
        public const string ROLLWEIGHT_VALUE = "#ROLLWEIGHT_VALUE#";
        public const string ROLLWEIGHT_UNIT = "#ROLLWEIGHT_UNIT#";
        public const string STORAGE_LABEL = "#STORAGE_LABEL#";
        public const string STORAGE_VALUE = "#STORAGE_VALUE#";
        public const string INCOMINGANGLE_LABEL = "#INCOMINGANGLE_LABEL#";
        public const string INCOMINGANGLE_VALUE = "#INCOMINGANGLE_VALUE#";
        public const string OUTGOINGANGLE_LABEL = "#OUTGOINGANGLE_LABEL#";
        public const string OUTGOINGANGLE_VALUE = "#OUTGOINGANGLE_VALUE#";
        public const string MEASUREANGLE_LABEL = "#MEASUREANGLE_LABEL#";
        public const string MEASUREANGLE_VALUE = "#MEASUREANGLE_VALUE#";
        public const string RESULTSPERSENSOR_LABEL = "#RESULTSPERSENSOR_LABEL#";
        public const string TOTALFORCE_LABEL = "#TOTALFORCE_LABEL#";
        public const string TOTALFORCE_VALUE = "#TOTALFORCE_VALUE#";
        public const string WEBTENSIONPORTION_LABEL = "#WEBTENSIONPORTION_LABEL#";
        public const string WEBTENSIONPORTION_VALUE = "#WEBTENSIONPORTION_VALUE#";
        public const string ROLLWEIGHTPORTION_LABEL = "#ROLLWEIGHTPORTION_LABEL#";
        public const string ROLLWEIGHTPORTION_VALUE = "#ROLLWEIGHTPORTION_VALUE#";
        public const string NEWTON = "#NEWTON#";
        public const string DEGREE = "#DEGREE#";

        public const string GAIN_HEADING_LABEL = "#GAIN_HEADING_LABEL#";
        public const string SENSOR_FACTOR_LABEL = "#SENSOR_FACTOR_LABEL#";
        public const string SENSOR_FACTOR_VALUE = "#SENSOR_FACTOR_VALUE#";
        public const string SENSOR_NP_LABEL = "#SENSOR_NP_LABEL#";
        public const string SENSOR_NP_VALUE = "#SENSOR_NP_VALUE#";
        public const string DIFF_SS_LABEL = "#DIFF_SS_LABEL#";
        public const string DIFF_SS_VALUE = "#DIFF_SS_VALUE#";
        public const string GAIN_VOLT_LABEL = "#GAIN_VOLT_LABEL#";
        public const string GAIN_VOLT_VALUE = "#GAIN_VOLT_VALUE#";
        public const string GAIN_RESULT_LABEL = "#GAIN_RESULT_LABEL#";
        public const string GAIN_RESULT_VALUE = "#GAIN_RESULT_VALUE#";
        public const string MVV = "#MVV#";
        public const string MV = "#MV#";
        public const string VOLTAGE = "#VOLTAGE#";

        /// <summary>
        /// RemoveText cuts from the first BUSBOX_START through the next BUSBOX_END, with both
        /// markers included.
        /// </summary>
        public const string BUSBOX_START = "#BUSBOX_START#";
        public const string BUSBOX_END = "#BUSBOX_END#";
        public const string BUSBOX_HEADING_LABEL = "#BUSBOX_HEADING_LABEL#";
        public const string BUSBOX_LABEL = "#BUSBOX_LABEL#";
        public const string BUSBOX_VALUE = "#BUSBOX_VALUE#";
        public const string DEZ_SIGNED_LABEL = "#DEZ_SIGNED_LABEL#";
        public const string DEZ_UNSIGNED_LABEL = "#DEZ_UNSIGNED_LABEL#";
        public const string HEX_LABEL = "#HEX_LABEL#";
        public const string TOTAL_FORCE_DEZ_SIGNED_VALUE = "#TOTAL_FORCE_DEZ_SIGNED_VALUE#";
        public const string TOTAL_FORCE_DEZ_UNSIGNED_VALUE = "#TOTAL_FORCE_DEZ_UNSIGNED_VALUE#";
        public const string TOTAL_FORCE_HEX_VALUE = "#TOTAL_FORCE_HEX_VALUE#";
        public const string WEBTENSIONP_DEZ_SIGNED_VALUE = "#WEBTENSIONP_DEZ_SIGNED_VALUE#";
        public const string WEBTENSIONP_DEZ_UNSIGNED_VALUE = "#WEBTENSIONP_DEZ_UNSIGNED_VALUE#";
        public const string WEBTENSIONP_HEX_VALUE = "#WEBTENSIONP_HEX_VALUE#";
        public const string ROLLWEIGHTP_DEC_SIGNED_VALUE = "#ROLLWEIGHTP_DEC_SIGNED_VALUE#";
        public const string ROLLWEIGHTP_DEC_UNSIGNED_VALUE = "#ROLLWEIGHTP_DEC_UNSIGNED_VALUE#";
        public const string ROLLWEIGHTP_HEX_VALUE = "#ROLLWEIGHTP_HEX_VALUE#";

        /// <summary>
        /// Only SetImage fills this placeholder, and every occurrence receives the same picture.
        /// </summary>
        private const string IMAGE = "#IMAGE#";

        private string myContent;

        public RtfHelper(string filePath)
        {
            // Throws if the template file is missing; the whole template stays in memory until
            // getRtfContent reads it.
            myContent = File.ReadAllText(filePath);
        }

        /// <summary>
        /// Writes the text in RTF: \ { } escaped, every non-ASCII character as \uN? so that the
        /// content stays ASCII.
        /// </summary>
        public void SetText(string placeholder, string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '\\' || c == '{' || c == '}')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c > 127)
                {
                    // RTF takes \u as a signed 16-bit number.
                    sb.Append("\\u").Append(((short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                }
                else
                {
                    sb.Append(c);
                }
            }
            // A placeholder that is absent from the template leaves the content unchanged.
            myContent = myContent.Replace(placeholder, sb.ToString());
        }

        /// <summary>
        /// Red is the first entry of the template's colour table.
        /// </summary>
        public void SetFontColorToRed(string placeholder)
        {
            // Wraps each occurrence in a group, so the colour ends after the placeholder's text.
            myContent = myContent.Replace(placeholder, @"{\cf1 " + placeholder + "}");
        }

        public void RemoveText(string startPlaceholder, string endPlaceholder)
        {
            // Both markers must be present; otherwise IndexOf or Remove throws
            // ArgumentOutOfRangeException. Example: START at 10 and END at 50 give end = 50 + 12 =
            // 62, so 52 characters are removed from 10.
            int start = myContent.IndexOf(startPlaceholder);
            int end = myContent.IndexOf(endPlaceholder, start) + endPlaceholder.Length;
            myContent = myContent.Remove(start, end - start);
        }

        /// <summary>
        /// Height and width are in WPF units (1/96 inch); RTF sizes the picture in twips.
        /// </summary>
        public void SetImage(PngBitmapEncoder png, int height, int width)
        {
            MemoryStream stream = new MemoryStream();
            png.Save(stream);
            // Hex digits without dashes, as \pngblip data expects.
            string hex = BitConverter.ToString(stream.ToArray()).Replace("-", "");
            // picw and pich give the bitmap's pixel size. The goals convert WPF units to twips at
            // 1440 / 96 = 15 per unit, so width 300 becomes 4500 twips, 3.125 inches.
            myContent = myContent.Replace(IMAGE, @"{\pict\pngblip\picw" + png.Frames[0].PixelWidth + @"\pich" + png.Frames[0].PixelHeight
                + @"\picwgoal" + width * 15 + @"\pichgoal" + height * 15 + " " + hex + "}");
        }

        /// <summary>
        /// Can be called at any time and returns the edits made so far.
        /// </summary>
        public string getRtfContent()
        {
            return myContent;
        }
    }
}
