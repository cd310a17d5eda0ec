/*
 * Keeps one process-wide Localization whose selected language decides two things: which XML string
 * file feeds an XmlDataProvider for bindings, and which culture formats numbers. Setting
 * SelectedLanguage loads the file from the executing assembly's folder plus the path in the enum
 * member's StringValue attribute. It then sets CultureString, points the provider at the document
 * root and raises LanguageChanged. The private constructor selects English, so the English file
 * has to load before Instance can be used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace MKB2.src.gui
{
    /// <summary>
    /// All the languages supperted by MKB
    /// </summary>
    public enum MkbLanguage
    {
        [StringValue(@"\resources\langs\mkb_en.xml")]
        English, 

        [StringValue(@"\resources\langs\mkb_de.xml")]
        German, 

        [StringValue(@"\resources\langs\mkb_fr.xml")]
        French, 

        [StringValue(@"\resources\langs\mkb_jp.xml")]
        Japan,
        
        [StringValue(@"\resources\langs\mkb_ch.xml")]
        Chinese,
    };

    /// <summary>
    /// Change language of the application
    /// </summary>
    public delegate void LanguageChangedHandler(object sender, CultureInfo newCulture);

    /// <summary>
    /// The selected language: its file is the Document of DataProvider, and its culture formats
    /// the numbers.
    /// </summary>
    public class Localization
    {
        /// <summary>
        /// Created eagerly by the static initializer, which runs the constructor; a failed English
        /// load there surfaces as a TypeInitializationException.
        /// </summary>
        private static Localization myInstance = new Localization();
        private XmlDataProvider myDataProvider = new XmlDataProvider { IsAsynchronous = false };
        private MkbLanguage mySelectedLanguage;

        public event LanguageChangedHandler LanguageChanged;

        private Localization()
        {
            SelectedLanguage = MkbLanguage.English;
        }

        public static Localization Instance
        {
            get { return myInstance; }
        }

        public XmlDataProvider DataProvider
        {
            get { return myDataProvider; }
        }

        public string CultureString { get; private set; }

        /// <summary>
        /// Loads the language's file from the program's folder and raises LanguageChanged.
        /// </summary>
        public MkbLanguage SelectedLanguage
        {
            get { return mySelectedLanguage; }
            set
            {
                // The document is loaded before any field changes, so if loading throws, the
                // previous language, culture and provider content stay as they were.
                XmlDocument document = new XmlDocument();
                // Each attribute path starts with a backslash, so it is appended straight to the
                // directory name with no extra separator.
                document.Load(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + StringValueAttribute.GetStringValue(value));
                mySelectedLanguage = value;
                switch (value)
                {
                    case MkbLanguage.German: CultureString = "de-DE"; break;
                    case MkbLanguage.French: CultureString = "fr-FR"; break;
                    case MkbLanguage.Japan: CultureString = "ja-JP"; break;
                    case MkbLanguage.Chinese: CultureString = "zh-CN"; break;
                    default: CultureString = "en-US"; break;
                }
                // Bindings then resolve relative to the file's root element, whatever it is named;
                // a root <strings> gives "/strings".
                myDataProvider.XPath = "/" + document.DocumentElement.Name;
                myDataProvider.Document = document;
                // No subscriber exists during construction, so only later changes raise the event;
                // French, for example, passes a CultureInfo for fr-FR.
                if (LanguageChanged != null)
                {
                    LanguageChanged(this, new CultureInfo(CultureString));
                }
            }
        }
    }
}
