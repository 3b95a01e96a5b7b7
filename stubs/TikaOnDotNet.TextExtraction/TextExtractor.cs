// Stand-in for TikaOnDotNet.TextExtraction.TextExtractor (not served). Extract(byte[]) reads the
// text of a Word document (.docx: the paragraphs of word/document.xml), of HTML (tags, scripts and
// styles dropped, entities decoded) and of plain UTF-8 text. Metadata["X-Parsed-By"] names the
// parser that read it; for any other content it is the empty parser and the text is empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace TikaOnDotNet.TextExtraction
{
    public class TextExtractionResult
    {
        public string Text { get; set; }
        public IDictionary<string, string> Metadata { get; set; }
    }

    public class TextExtractor
    {
        private const string EmptyParser = "org.apache.tika.parser.EmptyParser";

        public TextExtractionResult Extract(byte[] data)
        {
            string parser = EmptyParser, text = "";
            if (data.Length > 4 && data[0] == 'P' && data[1] == 'K')
            {
                text = WordText(data);
                if (text != null) parser = "org.apache.tika.parser.microsoft.ooxml.OOXMLParser";
            }
            else if (data.Length > 0 && Array.IndexOf(data, (byte)0) < 0)
            {
                try
                {
                    text = new UTF8Encoding(false, true).GetString(data).TrimStart('\uFEFF');
                    parser = "org.apache.tika.parser.txt.TXTParser";
                    if (Regex.IsMatch(text, @"^\s*(<!doctype\s+html|<html)", RegexOptions.IgnoreCase))
                    {
                        text = Regex.Replace(text, @"<(script|style)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        text = Regex.Replace(text, @"<(br|/p|/div|/h\d|/li|/tr)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
                        text = WebUtility.HtmlDecode(Regex.Replace(text, @"<[^>]*>", ""));
                        parser = "org.apache.tika.parser.html.HtmlParser";
                    }
                }
                catch (ArgumentException)
                {
                    text = "";
                }
            }
            return new TextExtractionResult
            {
                Text = text ?? "",
                Metadata = new Dictionary<string, string> { { "X-Parsed-By", parser } },
            };
        }

        /// <summary>The paragraphs of a .docx, one a line; null when the zip holds no Word document.</summary>
        private static string WordText(byte[] data)
        {
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    ZipArchiveEntry body = zip.GetEntry("word/document.xml");
                    if (body == null) return null;
                    XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                    XDocument doc;
                    using (Stream s = body.Open()) doc = XDocument.Load(s);
                    var sb = new StringBuilder();
                    foreach (XElement p in doc.Descendants(w + "p"))
                    {
                        foreach (XElement e in p.Descendants())
                        {
                            if (e.Name == w + "t") sb.Append(e.Value);
                            else if (e.Name == w + "tab") sb.Append('\t');
                            else if (e.Name == w + "br") sb.Append('\n');
                        }
                        sb.Append('\n');
                    }
                    return sb.ToString();
                }
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }
    }
}
