// Stands in for PDF Clown: its file layer (org.pdfclown.bytes, org.pdfclown.files).
using org.pdfclown.documents;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace org.pdfclown.bytes
{
    public class Stream
    {
        internal readonly System.IO.Stream BaseStream;

        public Stream(System.IO.Stream baseStream)
        {
            BaseStream = baseStream;
        }
    }
}

namespace org.pdfclown.files
{
    public enum SerializationModeEnum
    {
        Incremental
    }

    public class File
    {
        internal readonly PdfDocument PdfDocument;

        public File(bytes.Stream stream)
        {
            PdfDocument = PdfReader.Open(stream.BaseStream, PdfDocumentOpenMode.Modify);
            Document = new Document(this);
        }

        public Document Document { get; }

        /// <summary>Makes the dictionary an indirect object of this file.</summary>
        public objects.PdfReference Register(objects.PdfDictionary obj)
        {
            PdfDocument.Internals.AddObject(obj.Dictionary);
            return new objects.PdfReference(obj.Dictionary.Reference);
        }

        /// <summary>Writes the whole file, whatever the mode.</summary>
        public void Save(string path, SerializationModeEnum mode)
        {
            PdfDocument.Save(path);
        }
    }
}
