/*
 * Turns the form data, the selected sensor and an image of the angle display into a filled PDF,
 * then prints it, saves it where the user picks, or attaches it to an e-mail. All three actions go
 * through FillAndSavePdfFile, which fills a template embedded in the assembly and writes the
 * result to the path it is given. Printing and e-mail first write to the temp folder, deleting any
 * earlier file of the same name. User texts and error messages come from XPath lookups into the
 * current localization document, and the form fields bind to myFormData through DataContext.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Ookii.Dialogs.Wpf;
using MKB2.src.helper;
using System.Text;

namespace MKB2.src.gui {
    /// <summary>
    /// Interaction logic for MkbPage3.xaml
    /// </summary>
    public partial class MkbPage3 : Page {

	    private Mkb myMkb;
	    private Sensor mySelectedSensor;
	    private FormData myFormData;

	    public MkbPage3(Mkb mkb, Sensor selectedSensor) {
		    this.myMkb = mkb;
		    this.mySelectedSensor = selectedSensor;
		    this.myFormData = new FormData();

		    // Set before InitializeComponent so markup that refers to the Lang resource can
		    // resolve it while the page loads.
		    Resources["Lang"] = Localization.Instance.DataProvider;

		    InitializeComponent();

		    // The angle display control exists only after InitializeComponent, so it is given the
		    // Mkb here and not earlier.
		    myTmpAngleDisplayUC.Mkb = mkb;
		    DataContext = myFormData;
	    }
	  
	    public Sensor SelectedSensor {
		    get { return this.mySelectedSensor; }
	    }

	    public FormData FormData {
		    get { return this.myFormData; }
	    }

	    #region print
	    private void Button_Click_Print(object sender, System.Windows.RoutedEventArgs e)
        {
	        try {
		        PrintForm();
	        } catch (Exception ex) {
		        // The localized error text comes first and the exception message follows after a
		        // blank line.
		        MessageBox.Show(Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page3/Error/PrintError").InnerText + "\n\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
	        }
        }

	    /// <summary>
	    /// Prints the form. Is actually sending the print command to the 
	    /// default pdf software.
	    /// </summary>
	    private void PrintForm() {
		    // A fixed name is used, so each print replaces the file left by the previous one.
		    string fileName = Path.Combine(TmpDirHelper.GetTmpDir(), "cylenix-mkb2.pdf");

		    if (File.Exists(fileName)) {
			    File.Delete(fileName);
		    }
	
		    // save file to temp folder...
		    if (!FillAndSavePdfFile(fileName)) {
			    return;
		    }

		    // send print command...
		    var proc = new Process {
			    StartInfo = {
				    FileName = fileName,
				    UseShellExecute = true,
				    Verb = "print"
			    }
		    };

		    // With UseShellExecute and the "print" verb, the file is handed to whatever program
		    // the shell has registered for printing PDFs; Start does not wait for printing, and
		    // Dispose only releases the process handle.
		    proc.Start();
		    proc.Dispose();
	    }

	    #endregion


	    #region pdf creation
	    private Stream GetPdfTemplateStream() {
		    Assembly assembly = Assembly.GetExecutingAssembly();
		    string pdfTemplatePath = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Properties/PdfTemplatePath").InnerText;
		    // The template path becomes a manifest resource name by turning slashes into dots,
		    // e.g. "/res/form.pdf" gives "MKB2.res.form.pdf".
		    string resourceName = "MKB2" + pdfTemplatePath.Replace("/", ".");
		    return assembly.GetManifestResourceStream(resourceName);
	    }

	    /// <summary>
	    /// Failures are reported here and not rethrown; false tells callers such as PrintForm and
	    /// the e-mail handler that no file was saved, so they stop.
	    /// </summary>
	    private bool FillAndSavePdfFile(string fullFilename) {
		    try {

			    // The template stream is closed whether filling and saving succeed or throw.
			    using (Stream pdfTemplateStream = GetPdfTemplateStream()) {
				    var jpegBitmapEncoder = myTmpAngleDisplayUC.GetAngleDisplayAsJpeg(1.0f);

				    var mkbPdfCreator = new MkbPdfCreator(myFormData, myMkb, mySelectedSensor, jpegBitmapEncoder,Localization.Instance.SelectedLanguage);

				    // The template must be filled before SavePdfFile writes the result.
				    mkbPdfCreator.FillPdfTemplate(pdfTemplateStream);

				    mkbPdfCreator.SavePdfFile(fullFilename);
			    }
			    return true;

		    } catch(Exception ex) {

			    MessageBox.Show(Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page3/Error/SavePdfError").InnerText + "\n\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			    return false;
		    }
	    }
	    #endregion


	    #region save pdf

	    private void Button_Click_SavePdf(object sender, RoutedEventArgs e) {
		    VistaSaveFileDialog saveFileDlg = new VistaSaveFileDialog {
			    FileName = GetPdfFilename(),
			    DefaultExt = ".pdf",
			    Filter = "PDF|*.pdf",
		    };

		    bool? result = saveFileDlg.ShowDialog();

		    if (result == true) {
			    // The result is ignored because FillAndSavePdfFile already showed any error.
			    FillAndSavePdfFile(saveFileDlg.FileName);
		    }
	    }

        private string GetPdfFilename()
        {
            // Builds "<company> yy-MM-dd.pdf", e.g. "Acme 24-03-05.pdf"; an empty company gives "
            // 24-03-05.pdf". Characters not allowed in a file name, such as a slash, become "_".
            return new StringBuilder().Append(String.Join("_", (myFormData.Company ?? "").Split(Path.GetInvalidFileNameChars())))
                .Append(" ")  
                .Append(DateTime.Now.ToString("yy-MM-dd"))
                .Append(".pdf").ToString();
        }

        private void Button_Click_SendEmail(object sender, RoutedEventArgs e) {
		    // Unlike printing, the name carries the company and date, so the attachment has a
		    // readable name.
		    string fileName = Path.Combine(TmpDirHelper.GetTmpDir(), GetPdfFilename());

		    try {
			    if (File.Exists(fileName)) {
				    File.Delete(fileName);
			    }

			    // save pdf to a temp folder...
			    if (!FillAndSavePdfFile(fileName)) {
				    return;
			    }

			    // open mail default mail client with attachment and prefilled mail address... 

			    MAPI mapi = new MAPI();
			    mapi.AddAttachment(fileName);

			    string mailto = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page3/Email/RecipientTo").InnerText;
			    if (!string.IsNullOrEmpty(mailto)) {
				    mailto = mailto.Trim();
				    var strings = mailto.Split(',');
				    foreach (var str in strings) {
					    mapi.AddRecipientTo(str);
				    }
			    }

			    string subject = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page3/Email/Subject").InnerText;
			    // Apart from Japanese, the company name is appended directly to the localized
			    // subject text.
			    if (Localization.Instance.SelectedLanguage != MkbLanguage.Japan) {
				    subject = subject + this.FormData.Company;
			    }

			    string body = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page3/Email/Content").InnerText;

			    // Hands the subject and body to the mail popup along with the attachment and
			    // recipients added above.
			    mapi.SendMailPopup(subject, body);

		    } catch (Exception ex) {

			    // Any failure after the PDF is saved, including in the mail step, is reported with
			    // the localized e-mail error text.
			    MessageBox.Show(Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page3/Error/SendEmailError").InnerText + "\n\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
	    }

	    #endregion


    }

}
