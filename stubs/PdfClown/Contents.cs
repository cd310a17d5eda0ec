// Stands in for PDF Clown: its content layer (org.pdfclown.documents.contents and below):
// resources, images, fonts and text composition.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using org.pdfclown.documents.contents.fonts;
using org.pdfclown.documents.contents.xObjects;
using org.pdfclown.objects;
using org.pdfclown.util;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Advanced;
using RectangleF = System.Drawing.RectangleF;
using SizeF = System.Drawing.SizeF;

namespace org.pdfclown.documents.contents
{
    public class Resources
    {
        readonly PdfResources myResources;

        internal Resources(PdfResources resources)
        {
            myResources = resources;
        }

        /// <summary>Null when the page has no XObject resources.</summary>
        public XObjectResources XObjects
        {
            get
            {
                PdfSharp.Pdf.PdfDictionary xObjects = myResources.Elements.GetDictionary("/XObject");
                return xObjects == null ? null : new XObjectResources(xObjects);
            }
        }

        /// <summary>Names the font among the page's font resources.</summary>
        internal string AddFont(PdfSharp.Pdf.PdfDictionary font)
        {
            PdfSharp.Pdf.PdfDictionary fonts = myResources.Elements.GetDictionary("/Font");
            if (fonts == null)
                myResources.Elements["/Font"] = fonts = new PdfSharp.Pdf.PdfDictionary();
            string name = "/Font" + font.Reference.ObjectNumber;
            fonts.Elements.SetReference(name, font);
            return name;
        }
    }

    public class XObjectResources
    {
        readonly PdfSharp.Pdf.PdfDictionary myXObjects;

        internal XObjectResources(PdfSharp.Pdf.PdfDictionary xObjects)
        {
            myXObjects = xObjects;
        }

        public ICollection<PdfName> Keys
        {
            get { return myXObjects.Elements.Keys.Select(key => new PdfName(key.Substring(1))).ToList(); }
        }

        public XObject this[PdfName key]
        {
            get
            {
                PdfSharp.Pdf.PdfDictionary xObject = myXObjects.Elements.GetDictionary(key.Key);
                return xObject.Elements.GetName("/Subtype") == "/Image" ? new ImageXObject(xObject) : new XObject(xObject);
            }
            set { myXObjects.Elements.SetReference(key.Key, value.Dictionary); }
        }
    }
}

namespace org.pdfclown.documents.contents.xObjects
{
    public class XObject
    {
        internal readonly PdfSharp.Pdf.PdfDictionary Dictionary;

        internal XObject(PdfSharp.Pdf.PdfDictionary dictionary)
        {
            Dictionary = dictionary;
        }
    }

    public class ImageXObject : XObject
    {
        internal ImageXObject(PdfSharp.Pdf.PdfDictionary dictionary) : base(dictionary) {}

        /// <summary>Width and height in pixels.</summary>
        public SizeF Size
        {
            get { return new SizeF(Dictionary.Elements.GetInteger("/Width"), Dictionary.Elements.GetInteger("/Height")); }
        }
    }
}

namespace org.pdfclown.documents.contents.entities
{
    public class Image
    {
        readonly XImage myImage;

        Image(XImage image)
        {
            myImage = image;
        }

        /// <summary>Reads an image, for example a JPEG, from the stream.</summary>
        public static Image Get(System.IO.Stream stream)
        {
            return new Image(XImage.FromStream(stream));
        }

        /// <summary>Embeds the image in the document as an indirect object.</summary>
        public XObject ToXObject(Document context)
        {
            PdfImage image = new PdfImage(context.File.PdfDocument, myImage);
            context.File.PdfDocument.Internals.AddObject(image);
            return new ImageXObject(image);
        }
    }
}

namespace org.pdfclown.documents.contents.fonts
{
    /// <summary>A font whose subclass fills the dictionaries, codes and widths.</summary>
    public abstract class Font
    {
        protected bool symbolic;
        protected int defaultGlyphWidth;
        /// <summary>The characters the font has glyphs for, as keys.</summary>
        protected Dictionary<int, int> glyphIndexes;
        /// <summary>Glyph widths by character, in thousandths of the font size.</summary>
        protected Dictionary<int, int> glyphWidths;
        /// <summary>The byte code of each character.</summary>
        protected BiDictionary<ByteArray, int> codes;

        protected Font(Document context)
        {
            BaseDataObject = new PdfDictionary();
            BaseDataObject.Add(PdfName.Type, PdfName.Font);
        }

        public PdfDictionary BaseDataObject { get; }

        protected abstract PdfDictionary Descriptor { get; }

        protected virtual void Load()
        {
            OnLoad();
        }

        protected abstract void OnLoad();

        /// <summary>The byte codes of the text; characters without a glyph are left out.</summary>
        internal byte[] Encode(string text)
        {
            return text.Where(c => glyphIndexes.ContainsKey(c)).SelectMany(c => codes.GetKey(c).Data).ToArray();
        }

        internal double GetWidth(string text, double size)
        {
            int width;
            return text.Sum(c => glyphWidths.TryGetValue(c, out width) ? width : defaultGlyphWidth) * size / 1000;
        }
    }
}

namespace org.pdfclown.documents.contents.composition
{
    public enum XAlignmentEnum
    {
        Left
    }

    public enum YAlignmentEnum
    {
        Top
    }

    /// <summary>Collects content operations for one page and appends them to it on Flush.</summary>
    public class PrimitiveComposer
    {
        internal readonly Page Page;
        readonly StringBuilder myContent = new StringBuilder();

        public PrimitiveComposer(Page page)
        {
            Page = page;
        }

        internal Font Font { get; private set; }

        internal double FontSize { get; private set; }

        public void SetFont(Font font, double size)
        {
            PdfSharp.Pdf.PdfDictionary fontDictionary = font.BaseDataObject.Dictionary;
            if (!fontDictionary.IsIndirect)
                Page.PdfPage.Owner.Internals.AddObject(fontDictionary);
            Add("{0} {1} Tf", Page.Resources.AddFont(fontDictionary), size);
            Font = font;
            FontSize = size;
        }

        internal void Add(string format, params object[] args)
        {
            myContent.AppendLine(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public void Flush()
        {
            Page.PdfPage.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes(myContent.ToString()));
            myContent.Clear();
        }
    }

    /// <summary>Sets text into a frame, left and top aligned, in the composer's font.</summary>
    public class BlockComposer
    {
        readonly PrimitiveComposer myComposer;
        readonly List<string> myLines = new List<string>();
        RectangleF myFrame;

        public BlockComposer(PrimitiveComposer composer)
        {
            myComposer = composer;
        }

        /// <summary>Starts a block in frame, whose x and y count from the page's top left.</summary>
        public void Begin(RectangleF frame, XAlignmentEnum xAlignment, YAlignmentEnum yAlignment)
        {
            myFrame = frame;
            myLines.Clear();
        }

        /// <summary>Breaks the text into lines at line feeds and, where a line overruns the frame's width, at its last space.</summary>
        public void ShowText(string text)
        {
            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (char c in paragraph)
                {
                    if (line.Length > 0 && myComposer.Font.GetWidth(line + c, myComposer.FontSize) > myFrame.Width)
                    {
                        int space = line.LastIndexOf(' ');
                        myLines.Add(space > 0 ? line.Substring(0, space) : line);
                        line = space > 0 ? line.Substring(space + 1) : "";
                    }
                    line += c;
                }
                myLines.Add(line);
            }
        }

        /// <summary>Draws the lines that fit into the frame's height.</summary>
        public void End()
        {
            double size = myComposer.FontSize;
            PdfSharp.Pdf.PdfRectangle box = myComposer.Page.PdfPage.MediaBox;
            for (int i = 0; i < myLines.Count && (i + 1) * size * 1.2 <= myFrame.Height; i++)
            {
                string hex = BitConverter.ToString(myComposer.Font.Encode(myLines[i])).Replace("-", "");
                myComposer.Add("BT {0} {1} Td <{2}> Tj ET", box.X1 + myFrame.X, box.Y2 - myFrame.Y - size * (1 + 1.2 * i), hex);
            }
        }
    }
}
