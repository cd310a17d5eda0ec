using System.Linq;
using MKB2.src.pdf;
using org.pdfclown.documents.contents.composition;
using org.pdfclown.files;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace MKB2.Tests
{
    public class CJKFontTests
    {
        /// <summary>
        /// Loads the definition into the template, uses the font on page 1, saves the file and reads
        /// back the Type0 font and its CID font: the W runs give the half-width characters' CIDs
        /// at 500 (Japan1 has the backslash at 97 and the half-width katakana at 327 to 389).
        /// </summary>
        [Theory]
        [InlineData(false, "/UniGB-UCS2-H", "GB1", "[ 1 95 500 ]")]
        [InlineData(true, "/UniJIS-UCS2-H", "Japan1", "[ 1 60 500 62 95 500 97 97 500 323 323 500 327 389 500 ]")]
        public void FontDictionariesSayWhatTheDefinitionGives(bool japanese, string encoding, string ordering, string widths)
        {
            File file = new File(new org.pdfclown.bytes.Stream(typeof(CJKFont).Assembly.GetManifestResourceStream("MKB2.resources.pdf.template.pdf")));
            PrimitiveComposer composer = new PrimitiveComposer(file.Document.Pages[0]);
            composer.SetFont(japanese ? CJKFont.loadJapanese(file.Document) : CJKFont.loadChineseSimplified(file.Document), 11);
            composer.Flush();
            string path = System.IO.Path.GetTempFileName();
            file.Save(path, SerializationModeEnum.Incremental);

            PdfDictionary fonts = PdfReader.Open(path, PdfDocumentOpenMode.Import).Pages[0].Resources.Elements.GetDictionary("/Font");
            PdfDictionary type0 = fonts.Elements.Keys.Select(fonts.Elements.GetDictionary).Single(font => font.Elements.GetName("/Subtype") == "/Type0");
            PdfDictionary cidFont = type0.Elements.GetArray("/DescendantFonts").Elements.GetDictionary(0);
            PdfDictionary systemInfo = cidFont.Elements.GetDictionary("/CIDSystemInfo");
            Assert.Equal(encoding, type0.Elements.GetName("/Encoding"));
            Assert.Equal("Adobe", systemInfo.Elements.GetString("/Registry"));
            Assert.Equal(ordering, systemInfo.Elements.GetString("/Ordering"));
            Assert.Equal(4, systemInfo.Elements.GetInteger("/Supplement"));
            Assert.Equal(1000, cidFont.Elements.GetInteger("/DW"));
            Assert.Equal(widths, cidFont.Elements.GetArray("/W").ToString());
            System.IO.File.Delete(path);
        }

        /// <summary>
        /// Draws names with level-2 characters (圳, 鑫; 嵜, 颯) and reads back the codes written to
        /// page 1: a character the font does not list would be left out.
        /// </summary>
        [Theory]
        [InlineData(false, "深圳市鑫源", "<6DF157335E02946B6E90>")]
        [InlineData(true, "山嵜颯太", "<5C715D5C98AF592A>")]
        public void LevelTwoCharactersAreDrawn(bool japanese, string text, string codes)
        {
            File file = new File(new org.pdfclown.bytes.Stream(typeof(CJKFont).Assembly.GetManifestResourceStream("MKB2.resources.pdf.template.pdf")));
            PrimitiveComposer composer = new PrimitiveComposer(file.Document.Pages[0]);
            composer.SetFont(japanese ? CJKFont.loadJapanese(file.Document) : CJKFont.loadChineseSimplified(file.Document), 11);
            BlockComposer block = new BlockComposer(composer);
            block.Begin(new System.Drawing.RectangleF(50, 50, 200, 21), XAlignmentEnum.Left, YAlignmentEnum.Top);
            block.ShowText(text);
            block.End();
            composer.Flush();
            string path = System.IO.Path.GetTempFileName();
            file.Save(path, SerializationModeEnum.Incremental);

            PdfArray contents = PdfReader.Open(path, PdfDocumentOpenMode.Import).Pages[0].Contents;
            string drawn = System.Text.Encoding.ASCII.GetString(contents.Elements.GetDictionary(contents.Elements.Count - 1).Stream.UnfilteredValue);
            Assert.Contains(codes + " Tj", drawn);
            System.IO.File.Delete(path);
        }
    }
}
