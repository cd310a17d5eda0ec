// Stands in for PDF Clown: its document layer (org.pdfclown.documents and below): pages, form
// fields, document information and viewer preferences.
using System;
using System.Collections.Generic;
using System.Linq;
using org.pdfclown.documents.contents;
using org.pdfclown.documents.interaction.forms;
using org.pdfclown.documents.interaction.viewer;
using org.pdfclown.documents.interchange.metadata;
using PdfSharp.Pdf;

namespace org.pdfclown.documents
{
    public class Document
    {
        internal Document(files.File file)
        {
            File = file;
            Pages = ((IEnumerable<PdfPage>)file.PdfDocument.Pages).Select(page => new Page(page)).ToList();
            Form = new Form(file.PdfDocument.Internals.Catalog.Elements.GetDictionary("/AcroForm"));
        }

        public files.File File { get; }

        public IList<Page> Pages { get; }

        public Form Form { get; }

        public Information Information { get; set; }

        public ViewerPreferences ViewerPreferences { get; set; }
    }

    public class Page
    {
        internal readonly PdfPage PdfPage;

        internal Page(PdfPage pdfPage)
        {
            PdfPage = pdfPage;
            Resources = new Resources(pdfPage.Resources);
        }

        public Resources Resources { get; }
    }
}

namespace org.pdfclown.documents.interaction.forms
{
    public class Form
    {
        /// <summary>Reads the fields of the AcroForm dictionary, which may be null.</summary>
        internal Form(PdfDictionary acroForm)
        {
            Fields = new Dictionary<string, Field>();
            if (acroForm != null)
                AddFields(acroForm.Elements.GetArray("/Fields"), "");
        }

        /// <summary>The terminal fields by full name.</summary>
        public IDictionary<string, Field> Fields { get; }

        void AddFields(PdfArray fields, string parentName)
        {
            for (int i = 0; i < fields.Elements.Count; i++)
            {
                PdfDictionary field = fields.Elements.GetDictionary(i);
                string name = parentName + field.Elements.GetString("/T");
                PdfArray kids = field.Elements.GetArray("/Kids");
                if (kids != null && kids.Elements.GetDictionary(0).Elements.ContainsKey("/T"))
                    AddFields(kids, name + ".");
                else
                    Fields.Add(name, new Field(name, field));
            }
        }
    }

    public class Field
    {
        readonly PdfDictionary myField;

        internal Field(string name, PdfDictionary field)
        {
            Name = name;
            myField = field;
        }

        public string Name { get; }

        /// <summary>A text field takes the string, a check box the name of its state, "On" or "Off".</summary>
        public object Value
        {
            // Value and ReadOnly can only be set in this stub, unlike PDF Clown, whose Field
            // exposes both for reading as well.
            set
            {
                if (myField.Elements.GetName("/FT") == "/Btn")
                {
                    myField.Elements.SetName("/V", "/" + value);
                    myField.Elements.SetName("/AS", "/" + value);
                }
                else
                    myField.Elements["/V"] = new PdfString((string)value, PdfStringEncoding.Unicode);
            }
        }

        public bool ReadOnly
        {
            set { myField.Elements.SetInteger("/Ff", value ? myField.Elements.GetInteger("/Ff") | 1 : myField.Elements.GetInteger("/Ff") & ~1); }
        }
    }
}

namespace org.pdfclown.documents.interaction.viewer
{
    /// <summary>Writes straight into the document's viewer preferences.</summary>
    public class ViewerPreferences
    {
        readonly PdfViewerPreferences myPreferences;

        public ViewerPreferences(Document document)
        {
            myPreferences = document.File.PdfDocument.ViewerPreferences;
        }

        public bool DisplayDocTitle
        {
            set { myPreferences.DisplayDocTitle = value; }
        }
    }
}

namespace org.pdfclown.documents.interchange.metadata
{
    /// <summary>Writes straight into the document's information dictionary.</summary>
    public class Information
    {
        readonly PdfDocumentInformation myInfo;

        public Information(Document document)
        {
            myInfo = document.File.PdfDocument.Info;
        }

        public string Author { set { myInfo.Author = value; } }

        public DateTime CreationDate { set { myInfo.CreationDate = value; } }

        public string Creator { set { myInfo.Creator = value; } }

        public string Title { set { myInfo.Title = value; } }

        public string Subject { set { myInfo.Subject = value; } }
    }
}
