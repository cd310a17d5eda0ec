/*
 * Fills a two-page PDF form template from the user's form data, a computed Mkb result and an
 * optional selected sensor, then saves it to disk. A static table, built once, maps each AcroForm
 * field name to a lambda that turns those three inputs into the field's value: "On" or "Off" for
 * radio and check boxes, plain strings for text boxes, and localized numbers with units for result
 * fields. FillPdfTemplate opens the template, swaps the supplied JPEG in for the first large
 * image, writes and locks every field found in the table, and for Chinese and Japanese also draws
 * the text values onto both pages with an embedded CJK font. SavePdfFile must come after
 * FillPdfTemplate, because only FillPdfTemplate creates the PDF file object that SavePdfFile
 * writes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using org.pdfclown.documents.interaction.forms;
using org.pdfclown.files;
using System.Windows.Media.Imaging;

using org.pdfclown.documents;
using org.pdfclown.documents.contents.composition;
using org.pdfclown.documents.contents.fonts;
using org.pdfclown.objects;
using MKB2.src.gui.converter;
using MKB2.src.pdf;
using System.Linq;
using System.Drawing;
using org.pdfclown.documents.contents.xObjects;

namespace MKB2.src.gui
{
  /// <summary>
  /// Each instance holds the inputs for one output PDF, while the field-value table is static and
  /// shared by all instances, so every lambda takes its data as parameters instead of reading
  /// instance state.
  /// </summary>
  class MkbPdfCreator
  {
    /// <summary>
    /// Signature of every table entry: it gets all three inputs even when it uses only one. It
    /// returns Object so the result can be assigned directly to Field.Value, and every entry
    /// registered below returns a string, which is what the String casts in the CJK drawing code
    /// rely on.
    /// </summary>
    delegate Object GetFormDataValue(FormData formData, Mkb mkb, Sensor selectedSensor);
    /// <summary>
    /// Shared formatter for the three computed force results (total force and its two portions).
    /// </summary>
    static ResultStringConverter resultStringConverter = new ResultStringConverter();
    /// <summary>
    /// Shared formatter for the angles, the tension and the roll weight taken from the Mkb object.
    /// </summary>
    static LocalizedStringDoubleConverter localizedStringDoubleConverter = new LocalizedStringDoubleConverter();

    /// <summary>
    /// Keyed by the exact field name in the PDF template, so a key that differs from the template's
    /// name by even one character leaves that field untouched. Dictionary.Add throws on a duplicate
    /// key, so each field name can be registered only once.
    /// </summary>
    private static Dictionary<String, GetFormDataValue> setFormDataValueDict = new Dictionary<string, GetFormDataValue>();

    /// <summary>
    /// Maps true to "On" and false to "Off"; "Off" is the standard PDF name for the unselected
    /// state of a button field.
    /// </summary>
    static string GetPdfFieldCheckValue(bool checkState)
    {
      return checkState ? "On" : "Off";
    }

    /// <summary>
    /// Each radio option is registered as its own field name (for example ATEX_RB_YES and
    /// ATEX_RB_NO), so an option gets "On" only when the enum equals that option. With YesNoNotSet
    /// left unset, both options of a pair get "Off".
    /// </summary>
    static string GetPdfFieldRadioValue(bool checkState)
    {
      return checkState ? "On" : "Off";
    }

    /// <summary>
    /// Turns null into "" so that both the field assignment and BlockComposer.ShowText always
    /// receive a string; a non-empty input is returned unchanged, so "IP65" stays "IP65" and null
    /// becomes "".
    /// </summary>
    static string GetPdfString(String inputString)
    {
      if (String.IsNullOrEmpty(inputString))
        return "";

      return inputString;
    }

    /// <summary>
    /// Runs once, before the first use of the class, and fills the field table. A duplicate key
    /// here would make Add throw and the type initializer fail, which would make the whole class
    /// unusable.
    /// </summary>
    static MkbPdfCreator()
    {
      // Yes/No questions use one entry per option. Each entry compares the same FormData property
      // with a different enum value, so at most one option of a pair is "On".
      setFormDataValueDict.Add("ELEVTEMP_RB_YES", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.ElevatedTemperatureRange == YesNoNotSet.Yes);
      });
      setFormDataValueDict.Add("ATEX_RB_YES", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.Atex == YesNoNotSet.Yes);
        });
      setFormDataValueDict.Add("ATEX_RB_NO", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.Atex == YesNoNotSet.No);
        });
      // Free-text boxes copy the matching FormData string unchanged, with null mapped to "".
      setFormDataValueDict.Add("DISTASEN_TB_LENGTH", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.DistanceCableLength);
        });
      setFormDataValueDict.Add("SENSENV_TB_IP", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.SensorEnvironmentIp);
        });
      setFormDataValueDict.Add("FMS_TB_WZDM", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Wellenzapfendurchmesser);
        });
      setFormDataValueDict.Add("FMS_TB_WDMR", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Walzendurchmesser);
        });
      setFormDataValueDict.Add("FMS_TBVSLGR", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.VorgesehenesStehlager);
        });
      setFormDataValueDict.Add("ELEVTEMP_RB_NO", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.ElevatedTemperatureRange == YesNoNotSet.No);
        });
      setFormDataValueDict.Add("ELEVTEMP_TB", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.ElevatedTemparatureRangeMaxValue);
        });
      setFormDataValueDict.Add("AGGRMED_RB_YES", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.AggressiveMedia == YesNoNotSet.Yes);
        });
      setFormDataValueDict.Add("AGGRMED_RB_NO", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.AggressiveMedia == YesNoNotSet.No);
        });
      setFormDataValueDict.Add("REGREQ_RB_NO", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.RegulatorRequested == YesNoNotSet.No);
        });
      setFormDataValueDict.Add("REGREQ_RB_YES", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.RegulatorRequested == YesNoNotSet.Yes);
        });
      setFormDataValueDict.Add("AGGRMED_TB", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.AggressiveMediaType);
        });
      setFormDataValueDict.Add("ELEVPROT_RB_YES", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.ElevatedProtectionClass == YesNoNotSet.Yes);
        });
      setFormDataValueDict.Add("ELEVPROT_RB_NO", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.ElevatedProtectionClass == YesNoNotSet.No);
        });
      setFormDataValueDict.Add("ELEVPROT_TB", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.ElevatedProtectionClassIp);
        });
      setFormDataValueDict.Add("DISTASEN_RB_YES", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.DistanceSensoreAmplifierGreaterThanTwenty == YesNoNotSet.Yes);
        });
      setFormDataValueDict.Add("DISTASEN_RB_NO", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.DistanceSensoreAmplifierGreaterThanTwenty == YesNoNotSet.No);
        });
      // Sensor environment and amplifier environment follow the same one-entry-per-option pattern,
      // using their own enums instead of YesNoNotSet.
      setFormDataValueDict.Add("SENSENV_RB_WET", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.SensorEnvironment == SensorEnvironment.Wet);
        });
      setFormDataValueDict.Add("SENSENV_RB_DRY", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.SensorEnvironment == SensorEnvironment.Dry);
        });
      setFormDataValueDict.Add("AMPLEVN_RB_EC", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.AmplifierEnvironment == AmplifierEnvironment.ElectricalCabinet);
        });
      setFormDataValueDict.Add("AMPLEVN_RB_FE", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.AmplifierEnvironment == AmplifierEnvironment.FieldEnclosure);
        });
      // Check boxes are independent booleans, so both signal outputs can be "On" at the same time,
      // unlike the radio pairs.
      setFormDataValueDict.Add("SIGNOUT_CH_V", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldCheckValue(formData.SignalOutputsMinusTenToTenVolts);
        });
      setFormDataValueDict.Add("SIGNOUT_CH_A", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldCheckValue(formData.SignalOutputsFourToTwentymA);
        });
      // One entry per fieldbus option. The lambda for each option compares the same
      // FieldbusAmplifier property, so at most one of these fields is "On".
      setFormDataValueDict.Add("FIELDAMPL_RB_CCLINK", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.FieldbusAmplifier == FieldbusAmplifier.CCLink);
        });
      setFormDataValueDict.Add("FIELDAMPL_RB_PROFIBUS", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.FieldbusAmplifier == FieldbusAmplifier.Profibus);
        });
      setFormDataValueDict.Add("FIELDAMPL_RB_PROFINETIO", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.FieldbusAmplifier == FieldbusAmplifier.ProfinetIO);
        });
      setFormDataValueDict.Add("FIELDAMPL_RB_ETHERNETIP", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.FieldbusAmplifier == FieldbusAmplifier.EthernetIP);
        });
      setFormDataValueDict.Add("FIELDAMPL_RB_ETHERCAT", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.FieldbusAmplifier == FieldbusAmplifier.EtherCAT);
        });
      setFormDataValueDict.Add("FIELDAMPL_RB_DEVICENET", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.FieldbusAmplifier == FieldbusAmplifier.DeviceNET);
        });
      setFormDataValueDict.Add("FIELDAMPL_FB_CANOPEN", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.FieldbusAmplifier == FieldbusAmplifier.CANopen);
        });
      setFormDataValueDict.Add("FIELDAMPL_RB_NO", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.FieldbusAmplifier == FieldbusAmplifier.NoAmplifier);
        });
      setFormDataValueDict.Add("FIELDAMPL_RB_FURTHER", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldRadioValue(formData.FieldbusAmplifier == FieldbusAmplifier.FurtherAmplifier);
        });
      setFormDataValueDict.Add("FIELDAMPL_TB_TEXT", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.FieldbusAmplifierText);
        });
      setFormDataValueDict.Add("REMARKS_TB", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Remarks);
        });
      setFormDataValueDict.Add("WEREQ_CB_CONSULTING", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldCheckValue(formData.RequestConsulting);
        });
      setFormDataValueDict.Add("WEREQ_CB_CATALOG", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldCheckValue(formData.RequestCatalog);
        });
      setFormDataValueDict.Add("WEREQ_CB_QUOTATION", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfFieldCheckValue(formData.RequestQuotation);
        });
      setFormDataValueDict.Add("WEREQ_TB_PIECES", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.RequestPieces);
        });
      // Company is written to three separately named fields: the page 1 header, the page 2 header
      // and the contact block.
      setFormDataValueDict.Add("PG2_TB_NAME", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Company);
        });
      setFormDataValueDict.Add("PG1_TB_NAME", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Company);
        });
      setFormDataValueDict.Add("CONTACT_TB_COMPANY", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Company);
        });
      setFormDataValueDict.Add("CONTACT_TB_NAME", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Name);
        });
      setFormDataValueDict.Add("CONTACT_TB_STREET", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Street);
        });
      setFormDataValueDict.Add("CONTACT_TB_PHONE", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Phone);
        });
      setFormDataValueDict.Add("CONTACT_TB_POSTALCODE", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.PostalCode);
        });
      setFormDataValueDict.Add("CONTACT_TB_EMAIL", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Email);
        });
      setFormDataValueDict.Add("CONTACT_TB_CITY", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.City);
        });
      // The date is written to three fields in the same way as Company: page 1 header, page 2
      // header and contact block.
      setFormDataValueDict.Add("PG1_TB_DATE", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Date);
        });
      setFormDataValueDict.Add("PG2_TB_DATE", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Date);
        });
      setFormDataValueDict.Add("CONTACT_TB_DATE", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return GetPdfString(formData.Date);
        });
      // The angle is formatted by the localized converter and a degree sign is appended, so a
      // converter output of "30" appears as "30°".
      setFormDataValueDict.Add("MKB_TB_INCANGLE", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return localizedStringDoubleConverter.ConvertToString(mkb.IncomingAngle.Value) + "°";
        });
      setFormDataValueDict.Add("MKB_TB_OUTGANGLE", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return localizedStringDoubleConverter.ConvertToString(mkb.OutgoingAngle.Value) + "°";
        });
      setFormDataValueDict.Add("MKB_TB_MEASANGLE", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          return localizedStringDoubleConverter.ConvertToString(mkb.MeasureAngle.Value) + "°";
        });
      // The unit text is read from the localization XML under the active language's XPath plus
      // "/Page1/Unit/N" on every call. If that node is missing, SelectSingleNode returns null and
      // reading InnerText throws. The exception then leaves FillPdfField, because the lambda runs
      // outside its try block.
      setFormDataValueDict.Add("MKB_TB_TENSION", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
        String unit = Localization.Instance.DataProvider.Document.
        SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/Unit/N").InnerText;
        
        return localizedStringDoubleConverter.ConvertToString(mkb.Tension) + unit;
        });
      setFormDataValueDict.Add("MKB_TB_ROLLWEIGHT", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          // The roll-weight unit depends on RollWeightType, so it is produced by converting that
          // enum with a new EnumToLocalizedStringConverter under "Page1/Unit" rather than by the
          // fixed N node used for the forces.
          return localizedStringDoubleConverter.ConvertToString(mkb.RollWeight) + (String)(new EnumToLocalizedStringConverter() { XPath = "Page1/Unit" }.Convert(mkb.RollWeightType, null, null, null));
        });
      setFormDataValueDict.Add("MKB_TB_TOTALFORCE", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          string unit =
          Localization.Instance.DataProvider.Document.
          SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/Unit/N").InnerText;

          // The computed forces use resultStringConverter rather than the input converter, with
          // the same N unit appended as for the tension.
          return resultStringConverter.ConvertToString(mkb.TotalForce) + unit;
        });
      setFormDataValueDict.Add("MKB_TB_WEBTERNSIONPORT", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          string unit =
          Localization.Instance.DataProvider.Document.
          SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/Unit/N").InnerText;

          return resultStringConverter.ConvertToString(mkb.WebTensionPortion) + unit;
        });
        
      // The roll-weight portion is formatted the same way as the total force and the web-tension
      // portion.
      setFormDataValueDict.Add("MKB_TB_ROLLWEIGHTPORT", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          string unit =
          Localization.Instance.DataProvider.Document.
          SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/Unit/N").InnerText;

          return resultStringConverter.ConvertToString(mkb.RollWeightPortion) + unit;
        });
      setFormDataValueDict.Add("SENSOR_TB_SELECTEDSENSOR", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          // With no sensor selected the field is set to "", so the lambda never dereferences a
          // null sensor.
          return selectedSensor == null ? GetPdfString(null) : GetPdfString(selectedSensor.Name);
        });
        
       // Storage is written as localized text rather than a radio state, because it is also drawn
       // as page text in the CJK branches.
       setFormDataValueDict.Add("MKB_TB_STORAGE", (FormData formData, Mkb mkb, Sensor selectedSensor) =>
      {
          string storageData = "";
          // Only singleSided selects the single-sided text; every other Storage value falls
          // through to the dual-sided text.
          if (mkb.Storage == Storage.singleSided)
              storageData = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/RadioButton/Storage/SingleSided").InnerText;
          else
              storageData = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/RadioButton/Storage/DualSided").InnerText;

          return storageData;
        });
    }
    
    /// <summary>
    /// Only stores the inputs; no PDF work happens here. myPdfFile stays null until FillPdfTemplate
    /// runs.
    /// </summary>
    public MkbPdfCreator(FormData formData, Mkb mkb, Sensor selectedSensor, JpegBitmapEncoder mkbJpeg, MkbLanguage language)
    {
      myFormData = formData;
      myMkb = mkb;
      mySelectedSensor = selectedSensor;
      myPdfFile = null;
      myMkbJpeg = mkbJpeg;
      this.language = language;
    }

    /// <summary>
    /// Fields whose names are not in the table are skipped and keep their template value and
    /// editability. Fields that match get their computed value and are made read-only.
    /// </summary>
    void FillPdfField(Field pdfField)
    {
      if (setFormDataValueDict.ContainsKey(pdfField.Name))
      {
        // The lambda is invoked outside the try block, so its exceptions (for example a missing
        // localization node) propagate to the caller, while exceptions thrown by the value
        // assignment do not.
        Object setValue = setFormDataValueDict[pdfField.Name](myFormData, myMkb, mySelectedSensor);

        try
        {
          // If assigning the value throws, the exception is discarded and processing continues
          // with the read-only flag.
          pdfField.Value = setValue;
        }
        catch
        {
        }

        // Set whether or not the assignment succeeded, so every matched field ends up locked
        // against editing.
        pdfField.ReadOnly = true;
      }
    }

    /// <summary>
    /// Replaces the first large image in the template with the supplied JPEG. The search stops
    /// after one replacement, so further large images on later pages keep their template content.
    /// </summary>
    void ReplaceImage(org.pdfclown.documents.Document document)
    {
      // The encoder writes into an in-memory buffer so the JPEG can be handed to the PDF library
      // as a stream without touching the disk.
      System.IO.MemoryStream imageStream = new MemoryStream();
      myMkbJpeg.Save(imageStream);
      // Save leaves the position at the end of the written data. Rewinding to 0 lets Image.Get
      // read the JPEG from its first byte instead of from the end.
      imageStream.Position = 0;
      
      // The image XObject is built once, before the page scan. It is created even when no page
      // turns out to hold a matching image.
      XObject graph = org.pdfclown.documents.contents.entities.Image.Get(imageStream).ToXObject(document);
      
      // Pages are scanned in document order; a page without an XObject resource dictionary is
      // skipped.
      foreach (org.pdfclown.documents.Page page in document.Pages)
      {
        org.pdfclown.documents.contents.XObjectResources xr = page.Resources.XObjects;
        if (xr != null)
        {
          bool imageReplaced = false;
          
          // Iterates over a copied key list, so assigning a new XObject to a key does not change
          // the collection being enumerated.
          foreach (org.pdfclown.objects.PdfName key in xr.Keys.ToList())
          {
            XObject xo = xr[key];
            if (xo is ImageXObject)
            {
              // The height threshold picks out the large picture and skips small images: a
              // 120-high image is passed over, while a 480-high image is replaced.
              if (((ImageXObject)xo).Size.Height >= 200)
              {
                // Only the resource entry is redirected. The page content that draws this name
                // stays as it is and now shows the new image.
                xr[key] = graph;
                imageReplaced = true;
                break;
              }
            }
          }

          // Ends the page loop too, so at most one image in the whole document is replaced.
          if (imageReplaced)
            break;
        }
      }
    }
    
    /// <summary>
    /// Opens the template, swaps the image, fills the form fields and, for Chinese or Japanese
    /// only, also draws the text values as page content. The CJK branches write to Pages[0] and
    /// Pages[1], so the template must have at least two pages for them.
    /// </summary>
    public void FillPdfTemplate(Stream pdfStream)
    {
      // Keeps the opened file in a field because SavePdfFile writes this same object later.
      myPdfFile = new org.pdfclown.files.File(new org.pdfclown.bytes.Stream(pdfStream));
      org.pdfclown.documents.Document document = myPdfFile.Document;
      
      Form form = document.Form; //get or create AcroForm

      // The image swap changes only page resources and does not depend on the field values, so it
      // can run before the fields are filled.
      ReplaceImage(document);
      
      // Every field in the AcroForm is visited; FillPdfField decides which ones are written.
      foreach (Field pdfField in form.Fields.Values)
      {
        FillPdfField(pdfField);
      }

      // For Chinese and Japanese the values are also drawn as page content, using an embedded CJK
      // font. The rectangles are x, y, width and height in PDF points, with y counted
      // from the top because of PrimitiveComposer. They are fitted to the language-specific
      // template, so a change in the template layout means changing these numbers.
      if (language == MkbLanguage.Chinese)
      {
        // create a new PrimitiveComposer for your important page
        PrimitiveComposer cs = new PrimitiveComposer(document.Pages[0]);

        // The font is loaded once into this document and shared by both page composers at 11
        // points.
        var font = CJKFont.loadChineseSimplified(document);
        cs.SetFont(font, 11);

        // use a BlockComposer to place the text
        BlockComposer blkComposer = new BlockComposer(cs);

        // This header name box spans x 129 to 295, and the date box starts at 342, so the two do
        // not overlap. A height of 21 points holds one line of 11-point text.
        blkComposer.Begin(new RectangleF(129, 89, 166, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        // Uses the same table lambdas as the form fields, so the drawn text always matches the
        // field value. The String cast holds because every entry returns a string.
        blkComposer.ShowText((String)setFormDataValueDict["PG1_TB_NAME"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(342, 89, 86, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["PG1_TB_DATE"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        // The page 1 result column starts at x=179. Its rows are about 17 points apart: 433, 449,
        // 466, 484, 501 and 518.
        blkComposer.Begin(new RectangleF(179, 433, 205, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_TENSION"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(179, 449, 205, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_ROLLWEIGHT"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(179, 466, 205, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_INCANGLE"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(179, 484, 205, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_OUTGANGLE"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(179, 501, 205, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_MEASANGLE"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(179, 518, 205, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_STORAGE"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        // The column jumps from 518 to 563 before the three computed force rows, which then
        // continue at 580 and 598.
        blkComposer.Begin(new RectangleF(179, 563, 205, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_TOTALFORCE"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(179, 580, 205, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_WEBTERNSIONPORT"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(179, 598, 205, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_ROLLWEIGHTPORT"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        // second page
        // create a new PrimitiveComposer for your important page
        PrimitiveComposer cs2 = new PrimitiveComposer(document.Pages[1]);
        cs2.SetFont(font, 11);

        // use a BlockComposer to place the text
        BlockComposer blkComposer2 = new BlockComposer(cs2);

        blkComposer2.Begin(new RectangleF(116, 80, 166, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["PG2_TB_NAME"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(327, 80, 80, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["PG2_TB_DATE"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        // The three FMS values stack at x=248 with rows at 144, 162 and 178.
        blkComposer2.Begin(new RectangleF(248, 144, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["FMS_TB_WZDM"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(248, 162, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["FMS_TB_WDMR"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(248, 178, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["FMS_TBVSLGR"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(461, 144, 80, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["SENSOR_TB_SELECTEDSENSOR"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        // Only the free-text companions of the yes/no questions are drawn here, stacked at x=488.
        // Radio and check states are never drawn and appear only through the form fields.
        blkComposer2.Begin(new RectangleF(488, 238, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["ELEVTEMP_TB"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(488, 255, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["AGGRMED_TB"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(488, 273, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["ELEVPROT_TB"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(488, 290, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["DISTASEN_TB_LENGTH"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(488, 307, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["SENSENV_TB_IP"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(463, 523, 100, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["FIELDAMPL_TB_TEXT"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(397, 669, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["WEREQ_TB_PIECES"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        // The contact block uses two columns, x=112 and x=353, each with rows 18 points apart from
        // 696 to 750.
        blkComposer2.Begin(new RectangleF(112, 696, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_COMPANY"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(112, 714, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_STREET"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(112, 732, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_POSTALCODE"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(112, 750, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_CITY"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(353, 696, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_NAME"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(353, 714, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_PHONE"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();
        
        blkComposer2.Begin(new RectangleF(353, 732, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_EMAIL"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(353, 750, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_DATE"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        // The remarks box is 431 by 76 points, tall enough for several lines of 11-point text,
        // unlike the 21-point single-line boxes.
        blkComposer2.Begin(new RectangleF(136, 575, 431, 76), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["REMARKS_TB"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        // flush the contents into the content stream
        cs.Flush();
        // Until Flush is called, the composers only buffer their drawing operations. Without these
        // two calls none of the drawn text would reach the pages' content streams.
        cs2.Flush();
      }
      else if (language == MkbLanguage.Japan)
      {
        // create a new PrimitiveComposer for your important page
        PrimitiveComposer cs = new PrimitiveComposer(document.Pages[0]);

        // The Japanese branch repeats the Chinese steps with a Japanese CJK font and its own
        // coordinates, because its template places the boxes differently.
        var font = CJKFont.loadJapanese(document);
        cs.SetFont(font, 11);

        // use a BlockComposer to place the text
        BlockComposer blkComposer = new BlockComposer(cs);

        // The Japanese page 1 header sits at y=101, with the name starting at x=171 and the date
        // at x=476.
        blkComposer.Begin(new RectangleF(171, 101, 236, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["PG1_TB_NAME"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(476, 101, 95, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["PG1_TB_DATE"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        // The Japanese result column sits at x=192 and is 250 points wide. Rows are 17 points
        // apart from 455 to 540, then jump to 586 for the force results.
        blkComposer.Begin(new RectangleF(192, 455, 250, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_TENSION"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(192, 472, 250, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_ROLLWEIGHT"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(192, 489, 250, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_INCANGLE"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(192, 506, 250, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_OUTGANGLE"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(192, 523, 250, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_MEASANGLE"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(192, 540, 250, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_STORAGE"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(192, 586, 250, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_TOTALFORCE"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(192, 603, 250, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_WEBTERNSIONPORT"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        blkComposer.Begin(new RectangleF(192, 620, 250, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer.ShowText((String)setFormDataValueDict["MKB_TB_ROLLWEIGHTPORT"](myFormData, myMkb, mySelectedSensor));
        blkComposer.End();

        // second page
        // create a new PrimitiveComposer for your important page
        PrimitiveComposer cs2 = new PrimitiveComposer(document.Pages[1]);
        cs2.SetFont(font, 11);

        // use a BlockComposer to place the text
        BlockComposer blkComposer2 = new BlockComposer(cs2);

        // The Japanese page 2 header sits higher than the Chinese one, at y=67.
        blkComposer2.Begin(new RectangleF(171, 67, 240, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["PG2_TB_NAME"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(475, 67, 88, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["PG2_TB_DATE"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        // The FMS rows here sit at 127, 144 and 162; they are not the same offsets as in the
        // Chinese layout.
        blkComposer2.Begin(new RectangleF(248, 127, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["FMS_TB_WZDM"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(248, 144, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["FMS_TB_WDMR"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(248, 162, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["FMS_TBVSLGR"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(460, 127, 84, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["SENSOR_TB_SELECTEDSENSOR"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(488, 221, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["ELEVTEMP_TB"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(488, 238, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["AGGRMED_TB"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(488, 255, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["ELEVPROT_TB"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(488, 272, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["DISTASEN_TB_LENGTH"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(488, 290, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["SENSENV_TB_IP"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        // The fieldbus text box here is 55 points wide, compared with 100 in the Chinese layout.
        blkComposer2.Begin(new RectangleF(461, 503, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["FIELDAMPL_TB_TEXT"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(412, 665, 55, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["WEREQ_TB_PIECES"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        // The contact columns sit at x=112 and x=352, with rows from 692 to 746.
        blkComposer2.Begin(new RectangleF(112, 692, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_COMPANY"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(112, 710, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_STREET"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(112, 728, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_POSTALCODE"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(112, 746, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_CITY"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(352, 692, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_NAME"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(352, 710, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_PHONE"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(352, 728, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_EMAIL"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        blkComposer2.Begin(new RectangleF(352, 746, 168, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["CONTACT_TB_DATE"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        // The remarks box here is 430 by 80 points.
        blkComposer2.Begin(new RectangleF(135, 572, 430, 80), XAlignmentEnum.Left, YAlignmentEnum.Top);
        blkComposer2.ShowText((String)setFormDataValueDict["REMARKS_TB"](myFormData, myMkb, mySelectedSensor));
        blkComposer2.End();

        // flush the contents into the content stream
        cs.Flush();
        // Both composers must be flushed here as well, or the Japanese text never reaches the
        // pages.
        cs2.Flush();
      }
    }

    /// <summary>
    /// Sets document metadata and viewer preferences, then writes the result to the given path.
    /// myPdfFile is null until FillPdfTemplate has run, so calling this first throws.
    /// </summary>
    public void SavePdfFile(string fullTargetFilename)
    {
      var docTo = myPdfFile.Document;
      // A new Information object replaces any metadata dictionary the template already had.
      org.pdfclown.documents.interchange.metadata.Information info = new org.pdfclown.documents.interchange.metadata.Information(docTo);

      org.pdfclown.documents.interaction.viewer.ViewerPreferences viewerPreferences = new org.pdfclown.documents.interaction.viewer.ViewerPreferences(docTo);
      docTo.ViewerPreferences = viewerPreferences;
      // Tells PDF viewers to show the document title in the window title bar instead of the file
      // name.
      viewerPreferences.DisplayDocTitle = true;

      docTo.Information = info;
      info.Author = "Cylenix";
      // Stamped with the local time at the moment of saving.
      info.CreationDate = System.DateTime.Now;
      // Records the runtime type name, which is MKB2.src.gui.MkbPdfCreator for this class.
      info.Creator = this.GetType().FullName;
      info.Title = "";
      info.Subject = "";

      // Incremental mode appends the changes after the template's original bytes instead of
      // rewriting the whole file.
      myPdfFile.Save(fullTargetFilename, org.pdfclown.files.SerializationModeEnum.Incremental);

      
    }

    /// <summary>
    /// Constructor inputs, passed unchanged to every table lambda when a field value or drawn text
    /// is computed.
    /// </summary>
    FormData myFormData;
    Mkb myMkb;
    Sensor mySelectedSensor;
    /// <summary>
    /// Source of the picture that ReplaceImage puts into the template.
    /// </summary>
    JpegBitmapEncoder myMkbJpeg;
    /// <summary>
    /// Null until FillPdfTemplate opens the template; SavePdfFile writes this object.
    /// </summary>
    org.pdfclown.files.File myPdfFile;
    
    /// <summary>
    /// Chooses whether values are also drawn as page text, and with which font and coordinates; any
    /// other language gets the form fields only.
    /// </summary>
    MkbLanguage language;
  }
}
