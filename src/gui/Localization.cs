using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace MKB2.src.gui
{
    /// <summary>
    /// All the languages supperted by MKB
    /// </summary>
    public enum MkbLanguage
    {
        /// <summary>
        /// Paths are relative and begin with a backslash, so they are appended to a base folder;
        /// each language maps to one XML file.
        /// </summary>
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
}
