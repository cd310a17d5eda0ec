/*
 * A WPF page that lets the user edit the values of one shared Mkb object, shows validation errors,
 * and exports the results to the clipboard as RTF. The constructor wires the Mkb into the bindings
 * and writes default angles and values into it. Language changes from the Localization singleton
 * refresh the Mkb bindings and decide whether the busbox calculation is offered. The two copy
 * routines each fill an RtfHelper template with labels looked up in the language XML and values
 * formatted by converters, then put the RTF on the clipboard. Save and Load move the same Mkb
 * instance to and from a file through PersistenceHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using MKB2.src.gui.converter;
using Ookii.Dialogs.Wpf;
using MKB2.src.persistence;
using System.Globalization;
using System.ComponentModel;
namespace MKB2.src.gui
{
	/// <summary>
	/// Interaction logic for MkbPage1.xaml
	/// </summary>
	public partial class MkbPage1 : Page, INotifyPropertyChanged
	{
	    /// <summary>
	    /// Raised by firePropertyChanged so bindings to this page's own properties
	    /// (ShowBusboxCalculation, ShowAngleExplanation, ErrorText, ContainsError, Zoom) refresh.
	    /// </summary>
	    public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts true and is switched only by Local_LanguageChanged, according to whether the new
        /// culture is de-DE or en-US.
        /// </summary>
        private bool showBusboxCalculation = true;
        private Mkb mkb;
        private bool showAngleExplanation;
        /// <summary>
        /// Holds the current binding validation errors, keyed by the ValidationError object and
        /// mapped to its message text; ErrorText and ContainsError are both computed from it.
        /// </summary>
        private Dictionary<object, string> myErrorDict = new Dictionary<object, string>();
        private double myZoom;

        public bool ShowBusboxCalculation {
            get { return showBusboxCalculation; }
            set { 
                showBusboxCalculation = value;
                firePropertyChanged("ShowBusboxCalculation");
            }
        }

        public bool ShowAngleExplanation {
            get { return showAngleExplanation; }
            set { 
                showAngleExplanation = value;
                firePropertyChanged("ShowAngleExplanation");
            }
        }

        /// <summary>
        /// Exposes the Localization singleton so markup can bind to it through the page.
        /// </summary>
        public Localization Local {
            get { return Localization.Instance; }
        }

		public MkbPage1(Mkb mkb)
		{
			this.mkb = mkb;            
            // Stored before InitializeComponent so markup that refers to the Lang resource can
            // find it while the page is built.
            this.Resources["Lang"] = Localization.Instance.DataProvider;
			// Required to initialize variables
			InitializeComponent();            
            
			// The named elements exist only after InitializeComponent, so data contexts and the
			// Mkb references of both angle displays are set here. Both displays get the same Mkb
			// as the layout.
			LayoutRoot.DataContext = mkb;
            myAngleDisplayUC.Mkb = mkb;
            myTmpAngleDisplayUC.Mkb = mkb;

            // The language group binds to the page itself rather than to the Mkb.
            LanguageGroupBox.DataContext = this;

            // Winkel-Vorbelegung
            mkb.OutgoingAngle.Value = -90;
            mkb.IncomingAngle.Value = 0;
            mkb.MeasureAngle.Value = 0;

            // Wertevorbelegung
            mkb.RollWeight = 100;
            mkb.Tension = 100;

            myZoom = 1.0;

            // Subscribes to the singleton's language event for as long as the singleton holds this
            // handler.
            Local.LanguageChanged += new LanguageChangedHandler(Local_LanguageChanged);            
		}

        private void Local_LanguageChanged(object sender, CultureInfo newCulture)
        {
            this.mkb.CallPropertyChanged(null);     // Force update for busbox box value and hex display

            // CultureInfo equality compares the culture, so only exactly de-DE or en-US counts;
            // en-GB or fr-FR, for example, collapse the busbox expander and set
            // ShowBusboxCalculation to false.
            bool isForCulture = newCulture.Equals(new CultureInfo("de-DE")) || newCulture.Equals(new CultureInfo("en-US"));
            if( !isForCulture )
            {
                BusBoxExpander.IsExpanded = false;
            }
            this.ShowBusboxCalculation = isForCulture;
        }

		private void Button_Click(object sender, RoutedEventArgs e)
		{
            // Navigates to the second page with the same Mkb instance, so edits made there act on
            // the same data.
            this.NavigationService.Navigate(new MkbPage2(mkb));					
		}

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            this.CopyToClipboard();
        }

        private void ButtonAngleExplanation_Click(object sender, RoutedEventArgs e)
        {
            // Every step here flips a setting, so two clicks restore the starting state. The page
            // flag and the control flag are toggled separately and stay in step only if they
            // started in step.
            myAngleDisplayUC.ShowAngleExplanation = !myAngleDisplayUC.ShowAngleExplanation;
            this.ShowAngleExplanation = !this.ShowAngleExplanation;
            // The opacities alternate 1 → 0.25 → 1 and 0.5 → 0 → 0.5. A starting value other than
            // the exact compared one, such as 0.8, goes to 1 for AngleOpacity and to 0.5 for
            // BlockOpacity.
            myAngleDisplayUC.AngleOpacity = myAngleDisplayUC.AngleOpacity == 1 ? 0.25 : 1;
            myAngleDisplayUC.BlockOpacity = myAngleDisplayUC.BlockOpacity == 0.5 ? 0 : 0.5;
            myAngleDisplayUC.ShowDropLines = !myAngleDisplayUC.ShowDropLines;
        }

        private void Validation_Error(object sender, ValidationErrorEventArgs e)
        {
            String errorMessage = e.Error.ErrorContent.ToString();
            // Keyed by the error itself: WPF raises Added for a control's new error before
            // Removed for its old one, so each Removed takes out exactly the error it names.
            if (e.Action == ValidationErrorEventAction.Removed)
            {
                // Removing a key that is not present does nothing, so a Removed event for an
                // unknown error leaves the dictionary unchanged.
                myErrorDict.Remove(e.Error);
            }
            else
            {
                // The indexer adds a new entry or replaces the message of an error already stored,
                // so a repeated Added event does not duplicate text.
                myErrorDict[e.Error] = errorMessage;
            }

            // Both derived properties read the dictionary, so both are announced after every
            // change.
            firePropertyChanged("ErrorText");
            firePropertyChanged("ContainsError");
        }

        public string ErrorText
        {
            get
            {
                // Each message is followed by a newline, so the errors "A" and "B" give "A\nB\n",
                // and no errors give an empty string. The order is the dictionary's enumeration
                // order.
                StringBuilder sb = new StringBuilder();
                foreach (String text in myErrorDict.Values)
                {
                    sb.Append(text);
                    sb.Append("\n");
                }
                return sb.ToString();
            }
        }

        public bool ContainsError
        {
            get
            {
                // True as soon as at least one validation error is stored.
                return myErrorDict.Count != 0;
            }
        }

        private void CopyToClipboard()
        {
                        
            // The image is rendered from the temporary angle display at a 0.6 scale, while the
            // size passed to SetImage below comes from the visible display's canvas.
            PngBitmapEncoder png = myTmpAngleDisplayUC.GetAngleDisplayAsPng( 0.6);

            // Loads the first RTF template; every SetText call below replaces one of its
            // placeholders, keyed by the RtfHelper constants.
            RtfHelper rtfHelper = new RtfHelper(RtfHelper.FILE_PATH);

            // Convert.ToInt32 on a double rounds to the nearest integer and, on a tie, to the even
            // one, so a canvas height of 300.5 becomes 300 and 301.5 becomes 302.
            rtfHelper.SetImage(png, Convert.ToInt32(myAngleDisplayUC.CanvasHeight), Convert.ToInt32(myAngleDisplayUC.CanvasWidth));
            // Every label below is read from this language document with the provider's XPath as
            // prefix. A node missing from the document makes SelectSingleNode return null, and
            // reading InnerText then throws.
            XmlDataProvider xmlDataProvider = (XmlDataProvider)this.Resources["Lang"];
            // Runs the roll weight type through the same converter the page's markup uses, with no
            // target type, parameter or culture, to get the unit text placed in ROLLWEIGHT_UNIT.
            String rollWeightTypeString = (String)((EnumToLocalizedStringConverter)this.Resources["RollWeightTypeEnumToLocalizedStringConverter"]).Convert(mkb.RollWeightType, null, null, null);

            String dualSided = "";

            // Only singleSided selects the SingleSided text; every other Storage value is exported
            // as DualSided.
            if (mkb.Storage == Storage.singleSided)
            {
                dualSided = xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/RadioButton/Storage/SingleSided").InnerText;
            }
            else
            {
                dualSided = xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/RadioButton/Storage/DualSided").InnerText;
            }

            ResultStringConverter resultStringConverter = new ResultStringConverter();
            LocalizedStringDoubleConverter localizedStringDoubleConverter = new LocalizedStringDoubleConverter();

            // Labels come from the language XML and inputs go through the localized double
            // converter, while the three results further down use ResultStringConverter instead.
            rtfHelper.SetText(RtfHelper.TENSION_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/Tension").InnerText);
            rtfHelper.SetText(RtfHelper.TENSION_VALUE, localizedStringDoubleConverter.ConvertToString(mkb.Tension));
            rtfHelper.SetText(RtfHelper.ROLLWEIGHT_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/RollWeight").InnerText);
            rtfHelper.SetText(RtfHelper.ROLLWEIGHT_VALUE, localizedStringDoubleConverter.ConvertToString(mkb.RollWeight));
            rtfHelper.SetText(RtfHelper.INCOMINGANGLE_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/IncomingAngle").InnerText);
            rtfHelper.SetText(RtfHelper.INCOMINGANGLE_VALUE, localizedStringDoubleConverter.ConvertToString(mkb.IncomingAngle.Value));
            rtfHelper.SetText(RtfHelper.OUTGOINGANGLE_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/OutgoingAngle").InnerText);
            rtfHelper.SetText(RtfHelper.OUTGOINGANGLE_VALUE, localizedStringDoubleConverter.ConvertToString(mkb.OutgoingAngle.Value));
            rtfHelper.SetText(RtfHelper.MEASUREANGLE_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/MeasureDirection").InnerText);
            rtfHelper.SetText(RtfHelper.MEASUREANGLE_VALUE, localizedStringDoubleConverter.ConvertToString(mkb.MeasureAngle.Value));
            rtfHelper.SetText(RtfHelper.STORAGE_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/Storage").InnerText);
            rtfHelper.SetText(RtfHelper.STORAGE_VALUE, dualSided);
            
            rtfHelper.SetText(RtfHelper.RESULTSPERSENSOR_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/GroupBox/ResultsPerSensor").InnerText);
            rtfHelper.SetText(RtfHelper.TOTALFORCE_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/TotalForce").InnerText);
            rtfHelper.SetText(RtfHelper.TOTALFORCE_VALUE, resultStringConverter.ConvertToString(mkb.TotalForce));
            rtfHelper.SetText(RtfHelper.WEBTENSIONPORTION_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/WebTensionPortion").InnerText);
            rtfHelper.SetText(RtfHelper.WEBTENSIONPORTION_VALUE, resultStringConverter.ConvertToString(mkb.WebTensionPortion));
            rtfHelper.SetText(RtfHelper.ROLLWEIGHTPORTION_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/RollWeightPortion").InnerText);
            rtfHelper.SetText(RtfHelper.ROLLWEIGHTPORTION_VALUE, resultStringConverter.ConvertToString(mkb.RollWeightPortion));

            rtfHelper.SetText(RtfHelper.NEWTON, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Unit/N").InnerText);
            // The degree sign is a literal and is not looked up in the language document.
            rtfHelper.SetText(RtfHelper.DEGREE, "°");
            rtfHelper.SetText(RtfHelper.ROLLWEIGHT_UNIT, rollWeightTypeString);

            // Puts the filled template on the clipboard as RTF text.
            Clipboard.SetText(rtfHelper.getRtfContent(), TextDataFormat.Rtf);
        }

        private void CopyToClipboard2()
        {
            // Uses the second template, which holds the gain calculator and the busbox section
            // between the BUSBOX_START and BUSBOX_END markers.
            RtfHelper rtfHelper = new RtfHelper(RtfHelper.FILE_PATH2);
            XmlDataProvider xmlDataProvider = (XmlDataProvider)this.Resources["Lang"];

            ResultStringConverter resultStringConverter = new ResultStringConverter();
            // This converter is built with the argument 2, unlike the one in CopyToClipboard.
            LocalizedStringDoubleConverter localizedStringDoubleConverter = new LocalizedStringDoubleConverter(2);

            // Each limit flag turns its signed, unsigned and hex fields red. This happens before
            // the values are written and whether or not the busbox section is kept.
            if (mkb.LimitBusboxRollWeightPortion )
            {
                rtfHelper.SetFontColorToRed(RtfHelper.ROLLWEIGHTP_DEC_SIGNED_VALUE);
                rtfHelper.SetFontColorToRed(RtfHelper.ROLLWEIGHTP_DEC_UNSIGNED_VALUE);
                rtfHelper.SetFontColorToRed(RtfHelper.ROLLWEIGHTP_HEX_VALUE);
            }
            if (mkb.LimitBusboxTotalForce)
            {
                rtfHelper.SetFontColorToRed(RtfHelper.TOTAL_FORCE_DEZ_SIGNED_VALUE);
                rtfHelper.SetFontColorToRed(RtfHelper.TOTAL_FORCE_DEZ_UNSIGNED_VALUE);
                rtfHelper.SetFontColorToRed(RtfHelper.TOTAL_FORCE_HEX_VALUE);
            }
            if (mkb.LimitBusboxWebTensionPortion)
            {
                rtfHelper.SetFontColorToRed(RtfHelper.WEBTENSIONP_DEZ_SIGNED_VALUE);
                rtfHelper.SetFontColorToRed(RtfHelper.WEBTENSIONP_DEZ_UNSIGNED_VALUE);
                rtfHelper.SetFontColorToRed(RtfHelper.WEBTENSIONP_HEX_VALUE);
            }

            rtfHelper.SetText(RtfHelper.SENSOR_FACTOR_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/SensorFactor").InnerText);
            rtfHelper.SetText(RtfHelper.SENSOR_FACTOR_VALUE, localizedStringDoubleConverter.ConvertToString(mkb.SensorFactor));
            rtfHelper.SetText(RtfHelper.SENSOR_NP_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/SensorNominalPower").InnerText);
            rtfHelper.SetText(RtfHelper.SENSOR_NP_VALUE, localizedStringDoubleConverter.ConvertToString(mkb.SensorNominalPower));
            rtfHelper.SetText(RtfHelper.DIFF_SS_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/DifferentialSensorSignal").InnerText);
            rtfHelper.SetText(RtfHelper.DIFF_SS_VALUE, localizedStringDoubleConverter.ConvertToString(mkb.DifferentialSensorSignal));
            rtfHelper.SetText(RtfHelper.GAIN_VOLT_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/OutputVoltage").InnerText);
            rtfHelper.SetText(RtfHelper.GAIN_VOLT_VALUE, localizedStringDoubleConverter.ConvertToString(mkb.GainVoltage));
            rtfHelper.SetText(RtfHelper.GAIN_RESULT_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/Gain").InnerText);
            rtfHelper.SetText(RtfHelper.GAIN_RESULT_VALUE, localizedStringDoubleConverter.ConvertToString(mkb.GainResult));

            rtfHelper.SetText(RtfHelper.MVV, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Unit/mVV").InnerText);
            rtfHelper.SetText(RtfHelper.NEWTON, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Unit/N").InnerText);
            rtfHelper.SetText(RtfHelper.MV, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Unit/mV").InnerText);
            rtfHelper.SetText(RtfHelper.VOLTAGE, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Unit/V").InnerText);

            rtfHelper.SetText(RtfHelper.GAIN_HEADING_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/GainCalculator").InnerText);

            // Whether the busbox block is exported follows the expander on screen;
            // Local_LanguageChanged collapses it for other cultures, so they get the gain part
            // only.
            if (BusBoxExpander.IsExpanded)
            {
                rtfHelper.SetText(RtfHelper.BUSBOX_HEADING_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/BusCalculator").InnerText);
                rtfHelper.SetText(RtfHelper.BUSBOX_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/Busbox").InnerText);
                rtfHelper.SetText(RtfHelper.BUSBOX_VALUE, localizedStringDoubleConverter.ConvertToString(mkb.Busbox));
                

            

                rtfHelper.SetText(RtfHelper.TOTALFORCE_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/TotalForce").InnerText);
                rtfHelper.SetText(RtfHelper.WEBTENSIONPORTION_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/WebTensionPortion").InnerText);
                rtfHelper.SetText(RtfHelper.ROLLWEIGHTPORTION_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/RollWeightPortion").InnerText);
                rtfHelper.SetText(RtfHelper.DEZ_SIGNED_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/DezSigned").InnerText);
                rtfHelper.SetText(RtfHelper.HEX_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/Hex").InnerText);
                rtfHelper.SetText(RtfHelper.DEZ_UNSIGNED_LABEL, xmlDataProvider.Document.SelectSingleNode(xmlDataProvider.XPath + "/Page1/Label/DezUnsigned").InnerText);
                // Signed and unsigned values are written with their default integer formatting.
                rtfHelper.SetText(RtfHelper.TOTAL_FORCE_DEZ_SIGNED_VALUE, mkb.BusboxTotalForceS.ToString());
                rtfHelper.SetText(RtfHelper.TOTAL_FORCE_DEZ_UNSIGNED_VALUE, mkb.BusboxTotalForceU.ToString());
                // The "X4" format gives uppercase hex padded to at least four digits, so 255
                // becomes "0x00FF". Wider values are not cut off: 70000 becomes "0x11170".
                rtfHelper.SetText(RtfHelper.TOTAL_FORCE_HEX_VALUE, "0x" + mkb.BusboxTotalForceU.ToString("X4"));
                rtfHelper.SetText(RtfHelper.WEBTENSIONP_DEZ_SIGNED_VALUE, mkb.BusboxWebTensionPortionS.ToString());
                rtfHelper.SetText(RtfHelper.WEBTENSIONP_DEZ_UNSIGNED_VALUE, mkb.BusboxWebTensionPortionU.ToString());
                rtfHelper.SetText(RtfHelper.WEBTENSIONP_HEX_VALUE, "0x" + mkb.BusboxWebTensionPortionU.ToString("X4"));
                rtfHelper.SetText(RtfHelper.ROLLWEIGHTP_DEC_SIGNED_VALUE, mkb.BusboxRollWeightPortionS.ToString());
                rtfHelper.SetText(RtfHelper.ROLLWEIGHTP_DEC_UNSIGNED_VALUE, mkb.BusboxRollWeightPortionU.ToString());
                rtfHelper.SetText(RtfHelper.ROLLWEIGHTP_HEX_VALUE, "0x" + mkb.BusboxRollWeightPortionU.ToString("X4"));
                // With the section kept, both markers are replaced by empty text.
                rtfHelper.SetText(RtfHelper.BUSBOX_END, "");
                rtfHelper.SetText(RtfHelper.BUSBOX_START, "");
            }
            else
            {
                // With the expander closed, RemoveText gets the two markers and none of the busbox
                // values or labels are written.
                rtfHelper.RemoveText(RtfHelper.BUSBOX_START, RtfHelper.BUSBOX_END);
            }

            Clipboard.SetText(rtfHelper.getRtfContent(), TextDataFormat.Rtf);
        }

        private void MeasureTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking into the measure box switches the direction type to Custom; it is assigned
            // only when it is not already Custom.
            if (mkb.MeasureDirectionType != MeasureDirectionType.Custom)
            {
                mkb.MeasureDirectionType = MeasureDirectionType.Custom;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            Load();
            
        }

        public void Save()
        {
            PersistenceHelper pHelper = new PersistenceHelper();
            VistaSaveFileDialog saveFileDialog = new VistaSaveFileDialog();
            // The dialog starts with no file name, and the extension and filter both come from
            // PersistenceHelper.FILEEXTENSION.
            saveFileDialog.FileName = "";
            saveFileDialog.DefaultExt = "." + PersistenceHelper.FILEEXTENSION;
            saveFileDialog.Filter = "MKB|*." + PersistenceHelper.FILEEXTENSION;


            // ShowDialog returns a nullable bool, and only true (the user confirmed a file) goes
            // on to save.
            Nullable<bool> result = saveFileDialog.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document

                try
                {
                    pHelper.Serialize(saveFileDialog.FileName, mkb);
                }
                catch (Exception except)
                {                    
                    // Any exception from serializing is caught and shown as the localized
                    // SaveError text followed by the exception message; the page keeps running.
                    MessageBox.Show(Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/Error/SaveError").InnerText + "\n\n" + except.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

        }

        public void Load()
        {
     
            VistaOpenFileDialog openFileDialog = new VistaOpenFileDialog();
            openFileDialog.FileName = "";
            openFileDialog.DefaultExt = "." + PersistenceHelper.FILEEXTENSION;
            openFileDialog.Filter = "MKB|*." + PersistenceHelper.FILEEXTENSION;


            // Cancelling the dialog leaves the Mkb untouched.
            Nullable<bool> result = openFileDialog.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // Open document 
                this.Load(openFileDialog.FileName);
            }
        }


        /// <summary>
        /// Can be called directly with a path, without a dialog.
        /// </summary>
        public void Load(String filename)
        {
            PersistenceHelper pHelper = new PersistenceHelper();
            try
            {
                // Deserializes into the existing Mkb rather than replacing it, so the data context
                // set in the constructor still points at the loaded object.
                pHelper.Deserialize(filename, mkb);
            }
            catch (Exception except)
            {
                // Load failures are reported like save failures, with the localized LoadError text
                // and the exception message.
                MessageBox.Show(Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/Error/LoadError").InnerText + "\n\n" + except.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Copies the gain and busbox calculation, unlike Button_Click_2, which copies the
            // force result with the angle image.
            this.CopyToClipboard2();
        }

        public double Zoom
        {
            get
            {
                return myZoom;
            }
            set
            {
                // The change is announced on every assignment, even when the value is the same.
                myZoom = value;
                this.firePropertyChanged("Zoom");
            }
        }

        private void firePropertyChanged(String name)
        {
            // The event is null when nothing has subscribed, so the check avoids calling an empty
            // delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

    
	}
}
