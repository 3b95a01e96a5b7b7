/*
 * Exercises the document service end to end through one shared fixture. Each test posts, reads or
 * deletes documents over HTTP with svc.Call, then checks the rows and stored files that the
 * fixture exposes through Scalar, Db and DocFiles. A document key is a letter plus a row key: D1
 * is the lawdocs row with pk 1, and L3 is the LnkedDc row with id 3. Every test uses its own keys,
 * so tests don't see each other's documents.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Advantage.Data.Provider;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BralaTor.Tests
{
    /// <summary>
    /// xUnit creates one DocServiceFixture for this class and hands the same instance to every
    /// test, so rows and files written by one test are still there for the next.
    /// </summary>
    public class DocumentsTests : IClassFixture<DocServiceFixture>
    {
        private readonly DocServiceFixture svc;

        public DocumentsTests(DocServiceFixture svc)
        {
            this.svc = svc;
        }

        /// <summary>
        /// Posts a document in one piece, sending only name and base64 doc, without the len,
        /// chunkSize and chunkNumber fields that a chunked upload sends.
        /// </summary>
        private JObject PostWhole(string id, string name, byte[] data) =>
            svc.Call(HttpMethod.Post, id, new JObject { ["name"] = name, ["doc"] = Convert.ToBase64String(data) });

        [Fact]
        public void VersionAndSverAnswerWithoutKey()
        {
            // The version route is read with a plain GET on the fixture's HttpClient, outside
            // Call, so no key is sent.
            JObject version = JObject.Parse(svc.Http.GetStringAsync(svc.BaseAddress + "api3/version").Result);
            Assert.Equal(3, (int)version["Flavor"]);
            Assert.Equal("1.0.0.0", (string)version["Version"]);
            // apiKey: null sends no key, and SVER must still answer with errorno 0.
            JObject sver = svc.Call(HttpMethod.Get, "SVER", apiKey: null);
            Assert.Equal(0, (int)sver["errorno"]);
            Assert.Equal("ads", (string)sver["svcFlavor"]);
            Assert.Equal(svc.IndexConnection, (string)svc.Call(HttpMethod.Get, "SCS")["db"]);
            // DocStorage is also checked directly, outside HTTP: for the name pg it returns an
            // empty string, and the reference count for D 1 is non-negative, with err as the
            // failure message.
            var dst = new DocStorage("firm1", "data1");
            Assert.Equal("", dst.readConnectionInfo("pg"));
            Assert.True(dst.getDocRefCount('D', "1", out string err) >= 0, err);
        }

        [Fact]
        public void WrongApiKeyIsRefused()
        {
            // The body is a valid post, so only the wrong key can make it fail; both the write and
            // the read must give 403.
            JObject r = svc.Call(HttpMethod.Post, "D9", new JObject { ["name"] = "x.txt", ["doc"] = "eA==" }, apiKey: "wrong-key");
            Assert.Equal(403, (int)r["errorno"]);
            // The fk of lawdocs pk 9 stays DBNull, showing that the refused post linked nothing.
            Assert.Equal(DBNull.Value, svc.Scalar("select fk from lawdocs where pk = 9"));
            Assert.Equal(403, (int)svc.Call(HttpMethod.Get, "D9", apiKey: "wrong-key")["errorno"]);
        }

        [Fact]
        public void TextPostedWholeIsStoredEncryptedIndexedAndReadBack()
        {
            byte[] data = Encoding.UTF8.GetBytes("Meeting notes\r\nCall the court on Monday.");
            Assert.Equal(0, (int)PostWhole("D1", "notes.txt", data)["errorno"]);

            // lawdocs.fk points to the lawservice row that holds the text index and the hash.
            int ls = Convert.ToInt32(svc.Scalar("select fk from lawdocs where pk = 1"));
            // The index body starts with the file name written as notes  txt (two spaces where the
            // dot was), then CRLF, then the decoded text.
            Assert.Equal("notes  txt\r\nMeeting notes\r\nCall the court on Monday.", (string)svc.Scalar("select body from lawservice where pk = :pk", new AdsParameter(":pk", ls)));
            // The stored hash is the lowercase hex MD5 of the raw posted bytes; Trim removes any
            // column padding before the comparison.
            Assert.Equal(string.Concat(MD5.Create().ComputeHash(data).Select(b => b.ToString("x2"))), ((string)svc.Scalar("select hash from lawservice where pk = :pk", new AdsParameter(":pk", ls))).Trim());
            // One post gives exactly one history row.
            Assert.Equal(1L, Convert.ToInt64(svc.Scalar("select count(*) from lawservicehistory where fk = :fk", new AdsParameter(":fk", ls))));
            // No stored file contains the plaintext.
            Assert.DoesNotContain(svc.DocFiles(), f => File.ReadAllText(f).Contains("Meeting"));

            JObject got = svc.Call(HttpMethod.Get, "D1");
            Assert.Equal(Convert.ToBase64String(data), (string)got["doc"]);
            Assert.Equal(data.Length, (int)got["len"]);
            // Reading with a different password gives errorno 500 instead of returning the
            // content.
            Assert.Equal(500, (int)svc.Call(HttpMethod.Get, "D1", password: "another-password")["errorno"]);
        }

        [Fact]
        public void DocxTextIsIndexed()
        {
            // Builds a minimal .docx in memory: a zip holding only word/document.xml with one text
            // run. leaveOpen true keeps ms usable after the archive is disposed. Disposing the
            // archive is what finishes the zip, so ms.ToArray must come after the using block.
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (var w = new StreamWriter(zip.CreateEntry("word/document.xml").Open()))
                w.Write("<w:document xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main'><w:body><w:p><w:r><w:t>Dear client,</w:t></w:r></w:p></w:body></w:document>");
            Assert.Equal(0, (int)PostWhole("D2", "letter.docx", ms.ToArray())["errorno"]);
            // The text of the w:t run reaches the index body, found by joining lawdocs pk 2 to its
            // lawservice row.
            Assert.Contains("Dear client,", (string)svc.Scalar("select body from lawservice s join lawdocs d on d.fk = s.pk where d.pk = 2"));
            // The read returns the original zip bytes, not the extracted text.
            Assert.Equal(Convert.ToBase64String(ms.ToArray()), (string)svc.Call(HttpMethod.Get, "D2")["doc"]);
        }

        [Fact]
        public void ChunkedPostIsReadBackByChunk()
        {
            // A 27-byte file sent in 12-byte chunks: 12 + 12 + 3 = 27, so the last chunk is
            // shorter.
            string[] chunks = { "first chunk.", "second chunk", "end" };
            for (int i = 0; i < chunks.Length; i++)
            {
                // Each chunk repeats the total length and the chunk size, and chunkNumber counts
                // from 1.
                JObject r = svc.Call(HttpMethod.Post, "L3", new JObject { ["name"] = "long.txt", ["len"] = 27, ["chunkSize"] = 12, ["chunkNumber"] = i + 1,
                    ["doc"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(chunks[i])) });
                Assert.True(0 == (int)r["errorno"], r.ToString());
            }
            // After all three chunks the document has one version, curver 1, not one version per
            // chunk.
            Assert.Equal(1m, Convert.ToDecimal(svc.Scalar("select curver from lawservice s join LnkedDc l on l.fk = s.pk where l.id = 3")));
            for (int i = 0; i < chunks.Length; i++)
            {
                // L3/n returns chunk n alone, while len still reports the full 27.
                JObject got = svc.Call(HttpMethod.Get, "L3/" + (i + 1));
                Assert.Equal(chunks[i], Encoding.UTF8.GetString(Convert.FromBase64String((string)got["doc"])));
                Assert.Equal(27, (int)got["len"]);
            }
            // Only three chunks exist, so asking for chunk 4 gives 404.
            Assert.Equal(404, (int)svc.Call(HttpMethod.Get, "L3/4")["errorno"]);
        }

        [Fact]
        public void DeleteOfLinkedDocumentRemovesOnlyTheLink()
        {
            Assert.Equal(0, (int)PostWhole("D4", "shared.txt", Encoding.UTF8.GetBytes("shared"))["errorno"]);
            // Points link 4 at the same lawservice row as D4, so that content now has two
            // references.
            svc.Db("update LnkedDc set fk = (select fk from lawdocs where pk = 4) where id = 4");

            JObject r = svc.Call(HttpMethod.Delete, "D4");
            Assert.Equal(0, (int)r["errorno"]);
            // Deleting D4 removes its lawdocs row, yet L4 still reads the content because the
            // lawservice row is kept.
            Assert.Equal(0L, Convert.ToInt64(svc.Scalar("select count(*) from lawdocs where pk = 4")));
            Assert.Equal("shared", Encoding.UTF8.GetString(Convert.FromBase64String((string)svc.Call(HttpMethod.Get, "L4")["doc"])));
        }

        [Fact]
        public void DeleteOfLastReferenceRemovesFilesAndRows()
        {
            // Snapshot of the stored files before the post, used to show that the delete leaves
            // nothing behind.
            string[] before = svc.DocFiles();
            Assert.Equal(0, (int)PostWhole("D5", "gone.txt", Encoding.UTF8.GetBytes("gone"))["errorno"]);
            int ls = Convert.ToInt32(svc.Scalar("select fk from lawdocs where pk = 5"));

            // D5 is the only reference, so the delete removes the lawservice row, its history rows
            // and the lawdocs row.
            Assert.Equal(0, (int)svc.Call(HttpMethod.Delete, "D5")["errorno"]);
            Assert.Equal(0L, Convert.ToInt64(svc.Scalar("select count(*) from lawservice where pk = :pk", new AdsParameter(":pk", ls))));
            Assert.Equal(0L, Convert.ToInt64(svc.Scalar("select count(*) from lawservicehistory where fk = :fk", new AdsParameter(":fk", ls))));
            Assert.Equal(0L, Convert.ToInt64(svc.Scalar("select count(*) from lawdocs where pk = 5")));
            // Both lists are sorted so that the comparison doesn't depend on the order DocFiles
            // returns.
            Assert.Equal(before.OrderBy(f => f), svc.DocFiles().OrderBy(f => f));
        }
    }
}
