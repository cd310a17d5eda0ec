// Stands in for PDF Clown: its object model (org.pdfclown.objects).
using System.Drawing;
using PdfItem = PdfSharp.Pdf.PdfItem;

namespace org.pdfclown.objects
{
    public abstract class PdfDirectObject
    {
        internal PdfDirectObject(PdfItem item)
        {
            Item = item;
        }

        internal PdfItem Item { get; }
    }

    public class PdfName : PdfDirectObject
    {
        public static readonly PdfName Type = new PdfName("Type"), Font = new PdfName("Font"), Subtype = new PdfName("Subtype"),
            Type0 = new PdfName("Type0"), BaseFont = new PdfName("BaseFont"), CIDFontType0 = new PdfName("CIDFontType0"),
            DescendantFonts = new PdfName("DescendantFonts"), Encoding = new PdfName("Encoding"), CIDSystemInfo = new PdfName("CIDSystemInfo"),
            Ordering = new PdfName("Ordering"), Registry = new PdfName("Registry"), FontDescriptor = new PdfName("FontDescriptor"),
            Flags = new PdfName("Flags"), FontBBox = new PdfName("FontBBox"), ItalicAngle = new PdfName("ItalicAngle"),
            Ascent = new PdfName("Ascent"), Descent = new PdfName("Descent"), Leading = new PdfName("Leading"),
            CapHeight = new PdfName("CapHeight"), StemV = new PdfName("StemV"), FontName = new PdfName("FontName");

        public PdfName(string value) : base(new PdfSharp.Pdf.PdfName("/" + value)) {}

        /// <summary>The name with its leading slash, as PDFsharp keys it.</summary>
        internal string Key { get { return ((PdfSharp.Pdf.PdfName)Item).Value; } }
    }

    public class PdfInteger : PdfDirectObject
    {
        public PdfInteger(int value) : base(new PdfSharp.Pdf.PdfInteger(value)) {}
    }

    public class PdfReal : PdfDirectObject
    {
        public PdfReal(double value) : base(new PdfSharp.Pdf.PdfReal(value)) {}
    }

    public class PdfString : PdfDirectObject
    {
        public PdfString(string value) : base(new PdfSharp.Pdf.PdfString(value)) {}
    }

    public class PdfArray : PdfDirectObject
    {
        public PdfArray(params PdfDirectObject[] items) : base(new PdfSharp.Pdf.PdfArray())
        {
            foreach (PdfDirectObject item in items)
                Add(item);
        }

        public void Add(PdfDirectObject item)
        {
            ((PdfSharp.Pdf.PdfArray)Item).Elements.Add(item.Item);
        }
    }

    public class PdfDictionary : PdfDirectObject
    {
        public PdfDictionary() : base(new PdfSharp.Pdf.PdfDictionary()) {}

        internal PdfSharp.Pdf.PdfDictionary Dictionary { get { return (PdfSharp.Pdf.PdfDictionary)Item; } }

        /// <summary>Throws on a key that is already there.</summary>
        public void Add(PdfName key, PdfDirectObject value)
        {
            Dictionary.Elements.Add(key.Key, value.Item);
        }

        public void Remove(PdfName key)
        {
            Dictionary.Elements.Remove(key.Key);
        }
    }

    /// <summary>A reference to an object registered with the file.</summary>
    public class PdfReference : PdfDirectObject
    {
        internal PdfReference(PdfSharp.Pdf.Advanced.PdfReference reference) : base(reference) {}
    }

    public class Rectangle
    {
        public Rectangle(PointF lowerLeft, PointF upperRight)
        {
            BaseDataObject = new PdfArray(new PdfReal(lowerLeft.X), new PdfReal(lowerLeft.Y), new PdfReal(upperRight.X), new PdfReal(upperRight.Y));
        }

        public PdfArray BaseDataObject { get; }
    }
}
