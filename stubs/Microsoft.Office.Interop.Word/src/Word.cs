// Stand-in for the word-processor COM interop assembly (Microsoft.Office.Interop.Word), written from the
// calls in ModuleA (ManageWorkItem, RunInterviewViewModel, WordInterOp): open a .docx, read its
// built-in properties ("Revision Number", "Title", "Last Save Time", "Last Author"), add custom
// properties (late-bound Add(name, link, type, value)), close with or without saving, quit. The
// interfaces keep the COM-style signatures ([ComImport], optional ref arguments) the calls need; the
// work is done on the file with DocumentFormat.OpenXml. No word processor is started.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.VariantTypes;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1, wdPromptToSaveChanges = -2 }

    [ComImport, Guid("00020970-0000-0000-C000-000000000046")]
    public interface _Application
    {
        Documents Documents { get; }
        void Quit([In, Optional] ref object SaveChanges, [In, Optional] ref object OriginalFormat, [In, Optional] ref object RouteDocument);
    }

    [ComImport, Guid("00020970-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application { }

    [ComImport, Guid("0002096C-0000-0000-C000-000000000046")]
    public interface Documents
    {
        Document Open([In] ref object FileName, [In, Optional] ref object ConfirmConversions, [In, Optional] ref object ReadOnly,
            [In, Optional] ref object AddToRecentFiles, [In, Optional] ref object PasswordDocument, [In, Optional] ref object PasswordTemplate,
            [In, Optional] ref object Revert, [In, Optional] ref object WritePasswordDocument, [In, Optional] ref object WritePasswordTemplate,
            [In, Optional] ref object Format, [In, Optional] ref object Encoding, [In, Optional] ref object Visible,
            [In, Optional] ref object OpenAndRepair, [In, Optional] ref object DocumentDirection, [In, Optional] ref object NoEncodingDialog,
            [In, Optional] ref object XMLTransform);
    }

    [ComImport, Guid("0002096B-0000-0000-C000-000000000046")]
    public interface _Document
    {
        object CustomDocumentProperties { get; }
        object BuiltInDocumentProperties { get; }
        bool Saved { get; set; }
        void Close([In, Optional] ref object SaveChanges, [In, Optional] ref object OriginalFormat, [In, Optional] ref object RouteDocument);
    }

    [ComImport, Guid("0002096B-0000-0000-C000-000000000046")]
    public interface Document : _Document { }

    public class ApplicationClass : Application
    {
        readonly DocumentsClass documents = new DocumentsClass();
        public Documents Documents => documents;

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            foreach (var d in documents.Open_.ToList()) d.Close(ref SaveChanges, ref OriginalFormat, ref RouteDocument);
        }
    }

    public class DocumentsClass : Documents
    {
        internal readonly List<DocumentClass> Open_ = new List<DocumentClass>();

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            // Only FileName and ReadOnly are used, and the other Open arguments are ignored.
            bool readOnly = ReadOnly is bool b && b;
            var doc = new DocumentClass(this, (string)FileName, readOnly);
            Open_.Add(doc);
            return doc;
        }
    }

    public class DocumentClass : Document
    {
        readonly DocumentsClass owner;
        internal readonly WordprocessingDocument Package;

        internal DocumentClass(DocumentsClass owner, string path, bool readOnly)
        {
            this.owner = owner;
            Package = WordprocessingDocument.Open(path, !readOnly, new OpenSettings { AutoSave = false });
            CustomDocumentProperties = new CustomProperties(this);
            BuiltInDocumentProperties = new BuiltInProperties(this);
        }

        public object CustomDocumentProperties { get; }
        public object BuiltInDocumentProperties { get; }
        public bool Saved { get; set; } = true;

        /// Missing or wdSaveChanges: changes are written if the document is not saved;
        /// wdDoNotSaveChanges: they are dropped.
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            // wdPromptToSaveChanges, like any value other than wdDoNotSaveChanges, saves without
            // asking here, where Word would ask the user.
            bool discard = SaveChanges != null && !(SaveChanges is System.Reflection.Missing) && Convert.ToInt32(SaveChanges) == (int)WdSaveOptions.wdDoNotSaveChanges;
            if (!discard && !Saved) Package.Save();
            Package.Dispose();
            owner.Open_.Remove(this);
        }
    }

    /// The late-bound CustomDocumentProperties collection: Add(Name, LinkToContent, Type, Value), with Type an
    /// MsoDocProperties value (1 number, 2 boolean, 3 date, 4 string, 5 float).
    public class CustomProperties
    {
        const string FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";
        readonly DocumentClass doc;
        internal CustomProperties(DocumentClass doc) { this.doc = doc; }

        /// <summary>
        /// This returns the Open XML element, not a DocumentProperty with Name and Value as Word's
        /// Add does.
        /// </summary>
        public object Add(string Name, bool LinkToContent, object Type, object Value)
        {
            var part = doc.Package.CustomFilePropertiesPart ?? doc.Package.AddCustomFilePropertiesPart();
            if (part.Properties == null) part.Properties = new Properties();
            var props = part.Properties;
            if (props.Elements<CustomDocumentProperty>().Any(p => p.Name == Name))
                throw new ArgumentException("A property named " + Name + " already exists.");
            var prop = new CustomDocumentProperty
            {
                FormatId = FormatId, Name = Name,
                PropertyId = props.Elements<CustomDocumentProperty>().Select(p => (int)p.PropertyId.Value).DefaultIfEmpty(1).Max() + 1
            };
            switch (Convert.ToInt32(Type))
            {
                case 1: prop.VTInt32 = new VTInt32(Convert.ToInt32(Value).ToString()); break;
                case 2: prop.VTBool = new VTBool(Convert.ToBoolean(Value) ? "true" : "false"); break;
                case 3: prop.VTFileTime = new VTFileTime(Convert.ToDateTime(Value).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")); break;
                case 5: prop.VTDouble = new VTDouble(Convert.ToDouble(Value).ToString(System.Globalization.CultureInfo.InvariantCulture)); break;
                default: prop.VTLPWSTR = new VTLPWSTR(Convert.ToString(Value)); break;
            }
            props.AppendChild(prop);
            part.Properties.Save();
            doc.Saved = false;
            return prop;
        }
    }

    public class DocumentProperty
    {
        public string Name { get; internal set; }
        public object Value { get; internal set; }
    }

    /// The late-bound BuiltInDocumentProperties collection, read by name through Item.
    public class BuiltInProperties
    {
        readonly DocumentClass doc;
        internal BuiltInProperties(DocumentClass doc) { this.doc = doc; }

        [System.Runtime.CompilerServices.IndexerName("Item")]
        public DocumentProperty this[object Index]
        {
            get
            {
                var p = doc.Package.PackageProperties;
                string name = Convert.ToString(Index);
                object value;
                // Only these seven names are known, while Word also serves others such as
                // "Company". Word also takes an index number, which here becomes a string and
                // throws.
                switch (name)
                {
                    case "Title": value = p.Title; break;
                    case "Subject": value = p.Subject; break;
                    case "Author": value = p.Creator; break;
                    case "Last Author": value = p.LastModifiedBy; break;
                    case "Revision Number": value = p.Revision; break;
                    case "Creation Date": value = p.Created; break;
                    case "Last Save Time": value = p.Modified; break;
                    default: throw new ArgumentException("Unknown built-in document property " + name);
                }
                return new DocumentProperty { Name = name, Value = value };
            }
        }
    }
}
