/*
 * Maps one document id to its files under the customer and data folder and reads, writes or
 * deletes them, encrypting and decrypting through ALDocumentsController with the password given at
 * construction. The constructor decides from the files on disk whether the document is chunked and
 * loads its sizes from the .c file. Most methods report their outcome in nLastError and
 * sLastErrorDesc, 0 on success and HTTP-like codes otherwise. CreateFile must run before
 * storeChunk for a new chunked document.
 */
using System;
using System.IO;
using System.Linq;

namespace BralaTor
{
    /// <summary>
    /// One document version's files, on ALDocumentsController's path scheme and in its ".k" format
    /// (AES, IV first). A document stored whole is "&lt;path&gt;.k" (or a plain "&lt;path&gt;");
    /// one stored in chunks has "&lt;path&gt;.c" (its length and chunk size) and one "&lt;path&gt;.k&lt;n&gt;" a chunk.
    /// </summary>
    public class DocFileStorage
    {
        private String customer, datadir, id, encPwd;

        public String filename;
        public Boolean isOk, isChunked;
        public Int32 nFileSize, nChunkSize, nLastError;
        public String sLastErrorDesc = "";

        public Int32 nChunkCount {
            // The number of chunks, rounded up: size 10 with chunk size 4 gives (10+3)/4 = 3. A
            // chunk size of 0 gives 0, so nothing is divided by zero.
            get { return nChunkSize > 0 ? (nFileSize + nChunkSize - 1) / nChunkSize : 0; }
        }

        public DocFileStorage(String customer, String datadir, String id, String encPwd) {
            this.customer = customer;
            this.datadir = datadir;
            this.id = id;
            this.encPwd = encPwd;
            filename = ALDocumentsController.buildPath(customer, datadir, id);
            isChunked = File.Exists(filename + ".c");
            if (isChunked) {
                // Expects two numbers separated by a space, the length and then the chunk size, as
                // CreateFile writes them. Any other content makes the constructor throw.
                Int32[] info = File.ReadAllText(filename + ".c").Split(' ').Select(Int32.Parse).ToArray();
                nFileSize = info[0];
                nChunkSize = info[1];
            }
            isOk = isChunked || File.Exists(filename + ".k") || File.Exists(filename);
        }

        private void setError(Int32 errorNo, String errorDesc) {
            nLastError = errorNo;
            sLastErrorDesc = errorDesc;
        }

        /// <summary>The whole document, base64.</summary>
        public String getDocumentData() {
            try {
                // Prefers the encrypted .k file and falls back to the plain file. A document
                // stored only in chunks has neither, so it ends as 404.
                Byte[] data = File.Exists(filename + ".k")
                    ? ALDocumentsController.DecryptText(File.ReadAllBytes(filename + ".k"), encPwd)
                    : File.ReadAllBytes(filename);
                nFileSize = data.Length;
                setError(0, "");
                return Convert.ToBase64String(data);
            } catch (FileNotFoundException) {
                setError(404, "File not found");
            } catch (Exception) {
                setError(500, "Unexpected server error");
            }
            return null;
        }

        /// <summary>Chunk number chunk (from 1), base64.</summary>
        public void getChunk(Int32 chunk, ref String data) {
            // For a document that is not chunked, nChunkCount is 0, so every chunk number is
            // rejected. Read and decryption errors are not caught here.
            if (chunk < 1 || chunk > nChunkCount || !File.Exists(filename + ".k" + chunk)) {
                setError(404, "Chunk not found");
                return;
            }
            data = Convert.ToBase64String(ALDocumentsController.DecryptText(File.ReadAllBytes(filename + ".k" + chunk), encPwd));
            setError(0, "");
        }

        /// <summary>Starts a document of len bytes sent in chunks of chunkSize, with its first chunk.</summary>
        public void CreateFile(Int32 len, Int32 chunkSize, String b64) {
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                // Clears any earlier whole or chunked copy, so stale chunks are not mixed into the
                // new document.
                deleteFiles(filename);
                // The descriptor is written before any chunk, so storeChunk and later instances
                // treat the document as chunked.
                File.WriteAllText(filename + ".c", len + " " + chunkSize);
                nFileSize = len;
                nChunkSize = chunkSize;
                isOk = isChunked = true;
                storeChunk(1, b64);
            } catch (Exception) {
                setError(500, "Unexpected server error");
            }
        }

        public void storeChunk(Int32 chunk, String b64) {
            // Accepts a chunk only when the constructor found the document chunked or CreateFile
            // has run on this instance.
            if (!isChunked) {
                setError(404, "File not found");
            } else if (chunk < 1 || chunk > nChunkCount) {
                setError(400, "Invalid chunk number");
            } else {
                try {
                    // Each chunk is encrypted on its own and overwrites any earlier chunk of the
                    // same number, so chunks may arrive in any order.
                    File.WriteAllBytes(filename + ".k" + chunk, ALDocumentsController.EncryptText(Convert.FromBase64String(b64), encPwd, filename));
                    setError(0, "");
                } catch (Exception) {
                    setError(500, "Error storing chunk");
                }
            }
        }

        /// <summary>Deletes versions 1 to maxVersion of this document's package, then the folders left empty.</summary>
        public void DeleteAllVersions(Int32 maxVersion) {
            // The package id is the text before the first dot: "123.4" gives "123", and versions
            // "123.1" to "123.<maxVersion>" are deleted.
            String packageId = id.Contains(".") ? id.Substring(0, id.IndexOf('.')) : id;
            setError(0, "");
            for (Int32 version = 1; version <= maxVersion; version++) {
                try {
                    deleteFiles(ALDocumentsController.buildPath(customer, datadir, packageId + "." + version));
                } catch (Exception) {
                    setError(500, "Could not delete file");
                }
            }
            String folder = Path.GetDirectoryName(filename);
            // Removes up to three levels of folders that are now empty, starting at this
            // document's folder and stopping at the first one that still holds anything.
            for (Int32 level = 0; level < 3 && Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any(); level++) {
                Directory.Delete(folder);
                folder = Path.GetDirectoryName(folder);
            }
        }

        private static void deleteFiles(String path) {
            if (File.Exists(path + ".c")) {
                Int32[] info = File.ReadAllText(path + ".c").Split(' ').Select(Int32.Parse).ToArray();
                // Chunk files are counted from the .c file, so they are deleted before .c itself.
                // File.Delete skips a missing file but throws on a missing folder.
                for (Int32 chunk = 1; info[1] > 0 && chunk <= (info[0] + info[1] - 1) / info[1]; chunk++) {
                    File.Delete(path + ".k" + chunk);
                }
            }
            foreach (String ext in new[] { "", ".k", ".o", ".c" }) {
                File.Delete(path + ext);
            }
        }
    }
}
