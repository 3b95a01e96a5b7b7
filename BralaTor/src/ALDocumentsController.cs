/*
 * Stores, returns and deletes customer documents as AES-encrypted files on disk, keeping a
 * matching database entry through DocStorage. Except for the "SVER" read, each request first
 * passes validateApiKey. The X-enc header is then decrypted into a data password, with defEncPwd
 * used when the result is empty. Ids starting with 'S' read or save connection settings. Other ids
 * go to DocFileStorage, either whole or in numbered chunks. A whole upload is written as an
 * encrypted ".k" file at the path from buildPath. It is read back through ReadDoc, and only if the
 * content matches is the database entry updated with an MD5 checksum and the extracted text.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using TikaOnDotNet.TextExtraction;
using LorraTia.Common;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using IFilterTextReader;
using Advantage.Data.Provider;
using EPocalipse.IFilter;

namespace BralaTor {
    public class ALDocumentsController : ApiController {
		/// <summary>
		/// Key passed to HB_DecryptBase64 for both the X-enc header and the stored apikey setting.
		/// </summary>
		private        String            obs = "<header-decryption-key>";
		/// <summary>
		/// Read once when the type initializes. buildPath appends the encrypted customer name to it
		/// with no separator in between, so the root needs its own trailing separator.
		/// </summary>
		private static String docRoot        = myConfig.getDocFolder();

		/// <summary>
		/// Serves two roles: it is the key base for every encrypted path segment in buildPath, and
		/// the data password whenever X-enc decrypts to an empty string.
		/// </summary>
		private static String defEncPwd = "<default-encryption-password>"; 

        /// <summary>
        /// Filled on first use by getAppVersion and shared by all requests.
        /// </summary>
        static private String AssemblyVersion;

		// ----------------------------------------------------------------------------------------
		[HttpGet]
		[Route("~/api3/version")]
		public Object ApiVersion() {
			// Flavor 3 identifies this API surface, which is served under the api3 route.
			String sVersion = getAppVersion();
			return new { Flavor = 3, Version = sVersion };
		}

        /// <summary>
        /// Reads the FileVersion of the running assembly on the first call. Later calls return the
        /// cached value.
        /// </summary>
        private String getAppVersion() {
            if (String.IsNullOrEmpty(AssemblyVersion)) {
                AssemblyVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            return AssemblyVersion;
        }

        // ----------------------------------------------------------------------------------------
        internal static String buildPath(String customer, String datadir, String pId) {
			// Builds root + enc(customer) + datadir + enc(bucket) + enc(pId). Each segment is
			// encrypted with its own prefix letter ('c', 'p', 'd') added to pathKey, so the same
			// text gives a different name in each position.
			String packageId, pathKey = defEncPwd;
			var    docPath = docRoot;
			String subFolder = "";

            // Only the part before the first dot picks the bucket. For example, "0000012345.1"
            // gives "0000012345".
            if (pId.Contains(".")) {
                packageId = pId.Substring(0, pId.IndexOf('.'));
            } else {
                packageId = pId;
            }

			// "ping" and "renamedir" get an empty bucket name.
			if (packageId != "ping" && packageId != "renamedir") {
				Int64 baseNumber;
				try {
					// Drops the last three digits and rounds down to a multiple of 5, so each
					// bucket holds 5000 ids. For example, "0000012345" becomes "0000012", then 12,
					// then 10, then "0000010" (D7). A non-numeric id throws, and so does one
					// shorter than 3 characters because the Substring length goes negative. Both
					// cases land in bucket 0, padded to at least three digits.
					baseNumber = Convert.ToInt64(packageId.Substring(0, packageId.Length - 3));
					baseNumber = (baseNumber / 5) * 5;
				} catch {
					baseNumber = 0;
				}
				subFolder = baseNumber.ToString("D" + Math.Max(packageId.Length - 3, 3).ToString());
			}
			String customerFolder = docPath + HBCrypt.HB_CryptHex(customer, "c" + pathKey);
			docPath = customerFolder + 
			           Path.DirectorySeparatorChar + datadir + 
						Path.DirectorySeparatorChar + HBCrypt.HB_CryptHex(subFolder, "p" + pathKey) + 
			           Path.DirectorySeparatorChar + HBCrypt.HB_CryptHex(pId, "d" + pathKey);
			// The trailing separator stops a sibling folder that shares a name prefix from
			// passing. If datadir uses ".." to climb out of the customer folder, the resolved path
			// no longer starts with this prefix and an ArgumentException is thrown.
			String customerFull = Path.GetFullPath(customerFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!Path.GetFullPath(docPath).StartsWith(customerFull, StringComparison.OrdinalIgnoreCase)) {
				throw new ArgumentException("Invalid data folder", "datadir");
			}
			return docPath;
		}

		/// <summary>
		/// Turns every underscore into a backslash, so "a_b_c" becomes "a\b\c".
		/// </summary>
		private String fixFolderStructure(String id) {
		    if (id.Contains("_")) {
		        id = id.Replace('_', '\\');
		    }
		    return id;
		}

		// ----------------------------------------------------------------------------------------
		public Doc Get(string customer, string datadir, string id) { return Get(customer, datadir, id, 0); }

		/// <summary>
		/// Returns a Doc whose errorno follows HTTP codes (0, 403, 404, 500). Chunk 0 means the
		/// first chunk, and chunk numbers count from 1.
		/// </summary>
		public Doc Get(string customer, string datadir, string id, Int32 chunk) {
			DocStorage dst = new DocStorage(customer, datadir);
			Doc retDoc = new Doc() { docID = id, custID = customer };

			var passwd = String.Empty;
			var origId = String.Empty;
			String dataEncPassword = "";

			// "SVER" skips the key check and the X-enc read, so the version is available without
			// credentials. Its password then falls back to defEncPwd.
			if (id != "SVER") {
				if (!validateApiKey(retDoc)) {
					return retDoc;
				}
				// GetValues throws when a header is absent, so callers that pass the key check
				// must also send X-enc.
				String encHB = Request.Headers.GetValues("X-enc").First();
				String apiKey = Request.Headers.GetValues("X-Api-Key").First();
				dataEncPassword = LorraTia.Common.HBCrypt.HB_DecryptBase64(encHB, obs);
			}
			if (dataEncPassword.Length == 0) {
				dataEncPassword = defEncPwd;
			}

			String newId = String.Empty;

			// Ids starting with 'S' return here without touching any files. An 'S' id not listed
			// below comes back with only docID and custID set.
			if (id[0] == 'S') {
				switch (id) {
					case "SVER":
						String ver = getAppVersion();
						retDoc.svcVersion = ver;
						retDoc.svcFlavor = dst.getDatabaseFlavor();
						break;
					case "SCS":
						retDoc.db = dst.readConnectionInfo("ads");
						retDoc.svcFlavor = "ads";
						Console.WriteLine("{0} - Get cfg", DateTime.Now.ToString("s"));
						break;
					case "SCSPG":
						retDoc.db = dst.readConnectionInfo("pg");
						retDoc.svcFlavor = dst.getDatabaseFlavor();
						retDoc.svcFlavor = "pg";
						Console.WriteLine("{0} - Get PG cfg", DateTime.Now.ToString("s"));
						break;
				}
				return retDoc;
			}

			// Source ids are mapped to the stored document id. A result starting with "Error:"
			// signals failure and is passed on as errorDesc.
			if (id != "ping") {
			    newId = dst.SrcTableIdToLawServiceId(id);
			} else {
			    newId = id;
			}
			if (newId.StartsWith("Error:")) {
				retDoc.errorno   = 500;
				retDoc.errorDesc = newId;
				Console.WriteLine("{0} - File get error: {1}", DateTime.Now.ToString("s"), id);
			} else {
				id = newId;
				// The "test" customer and "ping" answer OK without opening storage.
				if (customer == "test" || id == "ping") {
					retDoc.errorno   = 0;
					retDoc.errorDesc = "OK";
					Console.WriteLine("{0} - Test: {1}", DateTime.Now.ToString("s"), id);
				} else {
					// The decrypted data password is handed to the file store. isOk false is
					// reported as 404.
					DocFileStorage dfs = new DocFileStorage(customer, datadir, id, dataEncPassword);
					if (!dfs.isOk) {
						retDoc.errorDesc = "File not found";
						retDoc.errorno   = 404;
						Console.WriteLine("{0} - File get, not found: {1}", DateTime.Now.ToString("s"), dfs.filename);
					} else if (dfs.isOk && !dfs.isChunked) {
					    retDoc.doc = dfs.getDocumentData();
						retDoc.len = dfs.nFileSize;
						retDoc.errorno = dfs.nLastError;
						retDoc.errorDesc = dfs.sLastErrorDesc;
						if (dfs.nLastError == 0) {
							Console.WriteLine("{0} - File encrypted get: {1}", DateTime.Now.ToString("s"), dfs.filename);
						} else {
							Console.WriteLine("{0} - File get error: {1}", DateTime.Now.ToString("s"), dfs.filename);
						}
					} else if (dfs.isOk && dfs.isChunked) {
						try {
							Console.WriteLine("{0} - File getting chunk: {1}", DateTime.Now.ToString("s"), dfs.filename);
							Int32  iChunk = chunk;
							String tempData = "";
							// Chunk 0 is treated as chunk 1.
							if (iChunk == 0) {
								iChunk = 1;
							}
							dfs.getChunk(iChunk, ref tempData);
							retDoc.doc = tempData;
							retDoc.len = dfs.nFileSize;
							retDoc.chunkSize = dfs.nChunkSize;
							retDoc.chunkNumber = iChunk;
							retDoc.errorno = dfs.nLastError;
							retDoc.errorDesc = dfs.sLastErrorDesc;
						} catch (Exception ex) {
							retDoc.errorno = 500;
							retDoc.errorDesc = "Unexpected server error";
							Console.WriteLine("{0} - File get error - chunked: {1}", DateTime.Now.ToString("s"), dfs.filename);
						}
					} else {
						retDoc.errorno = 500;
						retDoc.errorDesc = "Unexpected server error";
						Console.WriteLine("{0} - File get error: {1}", DateTime.Now.ToString("s"), dfs.filename);
					}
				}
			}
			return retDoc;
		}

		// ----------------------------------------------------------------------------------------
		private bool validateApiKey(Doc d) {
			// A missing X-Api-Key header is caught and becomes an empty string, which fails the
			// comparison unless the decrypted setting is also empty. On failure, d gets 403 and
			// the method returns false.
			String apiKey = String.Empty;
			try {
				apiKey = Request.Headers.GetValues("X-Api-Key").First();
			} catch {
				apiKey = String.Empty;
			}
			String keyValue = LorraTia.Common.HBCrypt.HB_DecryptBase64(Properties.Settings.Default.apikey, obs);

			if (apiKey != keyValue) {
				d.errorno = 403;
				d.errorDesc = "Access denied";
				Console.WriteLine("{0} - Wrong API password", DateTime.Now.ToString("s"));
				return false;
			}
			return true;
		}

		// ----------------------------------------------------------------------------------------
		public Doc Post(string customer, string datadir, String id, [FromBody] Doc par) {
			// Handles uploads: 'S' ids save settings, and other ids store a document whole
			// (chunkSize 0) or one chunk per call. id[0] is a type letter and the rest is the
			// source id.
			DocStorage dst = new DocStorage(customer, datadir);
			Doc retDoc = new Doc();

			if (!validateApiKey(retDoc)) {
				return retDoc;
			}

			retDoc.custID      = customer;
			retDoc.docID       = id;
			retDoc.name        = par.name;
			retDoc.chunkNumber = par.chunkNumber;
			retDoc.chunkSize   = par.chunkSize;
			retDoc.len         = par.len;
			
			String encHB = Request.Headers.GetValues("X-enc").First();
			String apiKey = Request.Headers.GetValues("X-Api-Key").First();
			String dataEncPassword = LorraTia.Common.HBCrypt.HB_DecryptBase64(encHB, obs);

			if (dataEncPassword.Length == 0) {
				dataEncPassword = defEncPwd;
			}

			// false saves the ADS connection and true saves the PG connection. Other 'S' ids do
			// nothing and return errorno 0.
			if (id[0] == 'S') {
				if (id == "SCS") {
					dst.saveConnectionInfo(par.db, false);
					Console.WriteLine("{0} - Set cfg", DateTime.Now.ToString("s"));
				} else if (id == "SCSPG") {
					dst.saveConnectionInfo(par.db, true);
					Console.WriteLine("{0} - Set PG cfg", DateTime.Now.ToString("s"));
				}
			} else {
				Int32 lawPrimaryKey, startChunk = 1;
				String errorDesc;
				// A whole upload or the first chunk creates a new database entry. Later chunks
				// look up the key of the existing entry instead, so chunk 1 must arrive first.
				if (retDoc.chunkSize == 0 || retDoc.chunkNumber == 1) {
					lawPrimaryKey = dst.createLawServiceEntry(id[0], id.Substring(1), out errorDesc);
				} else {
					lawPrimaryKey = dst.getLawServicePK(id[0], id.Substring(1), out Int32 curVersion, out errorDesc);
				}
				// A key of 0 or below means the database call failed, and no file is touched.
				if (lawPrimaryKey <= 0) {
					retDoc.errorDesc = errorDesc;
					retDoc.errorno   = 500;
					Console.WriteLine("{0} - File put error, DB error: {1}", DateTime.Now.ToString("s"), errorDesc);
				} else {
					// New format, document id is 10 char primary key from dlaw_service
					String pathId = lawPrimaryKey.ToString("D10") + ".1";
					// For example, key 12345 gives pathId "0000012345.1", which buildPath places
					// in bucket "0000010".
					DocFileStorage dfs = new DocFileStorage(customer, datadir, pathId, dataEncPassword);
					if (retDoc.chunkSize == 0) {
						byte[] data;
						String folder, filename, docExt, blockText = "", docChecksum = "";

						filename = buildPath(customer, datadir, pathId);
						folder = Path.GetDirectoryName(filename);
						if (!Directory.Exists(folder)) {
							Directory.CreateDirectory(folder);
						}
						// Both the plain and ".k" forms are removed before writing. Delete errors
						// are swallowed here, and the existence check below decides whether to go
						// on.
						if (File.Exists(filename) || File.Exists(filename + ".k")) {
							try {
								File.Delete(filename);
							} catch (Exception ex) {
							}
							try {
								File.Delete(filename + ".k");
							} catch (Exception ex) {
							}
						}
						if (!File.Exists(filename)) {
							try {
								// Invalid base64 throws FormatException, which the outer catch
								// reports as 500.
								data = Convert.FromBase64String(par.doc);
								docExt = Path.GetExtension(par.name);

								try {
									// For example, "report.pdf" becomes "report  pdf" plus CRLF,
									// so the file name is searchable alongside the extracted text.
									String docName = Path.GetFileNameWithoutExtension(par.name) + " " + Path.GetExtension(par.name).Replace('.', ' ') + "\r\n";
									// The original extension is appended so the IFilter fallback
									// can pick a filter by type.
									blockText = getTextFromDocument(data, filename + docExt);
									// Without RegexOptions.Multiline, ^ matches only at the start.
									// The greedy \s* strips leading whitespace up to the last CRLF
									// in that run, and blank lines further in stay.
									blockText = System.Text.RegularExpressions.Regex.Replace(blockText, @"^\s*\r\n", "");
									blockText = docName + blockText;

									// Lowercase hex MD5 of the decoded plain bytes, not of the
									// encrypted file. If text extraction throws first, the
									// checksum stays empty.
									MD5 md5Hash = MD5.Create();
									Byte[] hash = md5Hash.ComputeHash(data);
									StringBuilder sBuilder = new StringBuilder();
									for (int i = 0; i < hash.Length; i++) {
										sBuilder.Append(hash[i].ToString("x2"));
									}
									docChecksum = sBuilder.ToString();
								} catch (Exception ex) {
									try {
										// The error message itself becomes the stored text, so the
										// upload still continues.
										blockText = "Exception: " + ex.Message;
									} catch (Exception ex2) {
										blockText = "Exception: extracting text from document.";
									}
								}
								
								// Only the encrypted ".k" file is written. The plain filename is
								// never created by this path.
								Byte[] encDoc = EncryptText(data, dataEncPassword, filename);
								File.WriteAllBytes(filename + ".k", encDoc);
								// Reading the file back through ReadDoc and comparing base64
								// confirms that decryption restores the upload. Only on a match is
								// the entry marked 'C'.
								Doc testD = ReadDoc(filename, dataEncPassword);
								if (par.doc == testD.doc) {
									retDoc.len       = data.Length;
									retDoc.errorno   = 0;
									retDoc.errorDesc = "";
									Console.WriteLine("{0} - File put: {1}", DateTime.Now.ToString("s"), filename);
									dst.updateLawServiceEntry('C', id[0], id.Substring(1), lawPrimaryKey, "API", docChecksum, blockText, out errorDesc);
								} else {
									retDoc.len       = data.Length;
									retDoc.errorno   = 500;
									retDoc.errorDesc = "Error storing document";
									Console.WriteLine("{0} - File put, error storing: {1}", DateTime.Now.ToString("s"), filename);
								}
							} catch (Exception ex) {
								retDoc.errorno   = 500;
								retDoc.errorDesc = "Unexpected server error";
								Console.WriteLine("{0} - File put error: {1}", DateTime.Now.ToString("s"), filename);
							}
						} else {
							retDoc.errorDesc = "Could not delete previous file";
							retDoc.errorno   = 500;
							Console.WriteLine("{0} - File put error, can't delete old file: {1}", DateTime.Now.ToString("s"), filename);
						}
					} else {
						// Chunk 1 creates the file using the total length and chunk size. The
						// entry is marked 'C' only after the last chunk (chunkNumber equal to
						// nChunkCount) is stored without error, and it gets no checksum or text.
						if (retDoc.chunkNumber == 1) {
							dfs.CreateFile(retDoc.len, retDoc.chunkSize, par.doc);
						} else {
							dfs.storeChunk(retDoc.chunkNumber, par.doc);
							if (dfs.nLastError == 0 && retDoc.chunkNumber == dfs.nChunkCount) {
								dst.updateLawServiceEntry('C', id[0], id.Substring(1), lawPrimaryKey, "API", "", "", out errorDesc);
							}
						}

						if (dfs.nLastError == 0) {
							Console.WriteLine("{0} - File put chunk {2}: {1}", DateTime.Now.ToString("s"), dfs.filename, retDoc.chunkNumber);
						} else {
							Console.WriteLine("{0} - File put chunk {2} error: {1}", DateTime.Now.ToString("s"), dfs.filename, retDoc.chunkNumber);
						}
						retDoc.errorno   = dfs.nLastError;
						retDoc.errorDesc = dfs.sLastErrorDesc;
					}
				}
			}

			return retDoc;
		}

		// ----------------------------------------------------------------------------------------
		private Doc ReadDoc(String filename, String encPwd) {
			// Prefers the encrypted ".k" file and falls back to a plain file. Either way the
			// content comes back as base64. With neither file present it returns 404.
			Doc retDoc = new Doc() { docID = String.Empty, custID = String.Empty };
			if (File.Exists(filename + ".k")) {
				try {
					Byte[] decrypted = File.ReadAllBytes(filename + ".k");
					decrypted = DecryptText(decrypted, encPwd);
					String text = Convert.ToBase64String(decrypted);
					retDoc.doc = text;
					retDoc.len = decrypted.Length;
					retDoc.errorno = 0;
					Console.WriteLine("{0} - ReadDoc.k: {1}", DateTime.Now.ToString("s"), filename);
				} catch (Exception ex) {
					retDoc.errorno = 500;
					retDoc.errorDesc = "Unexpected server error";
					Console.WriteLine("{0} - ReadDoc.k error: {1}", DateTime.Now.ToString("s"), filename);
				}
			} else if (File.Exists(filename)) {
				try {
					Byte[] read = File.ReadAllBytes(filename);
					String text = Convert.ToBase64String(read);
					retDoc.doc = text;
					retDoc.len = read.Length;
					retDoc.errorno = 0;
					Console.WriteLine("{0} - ReadDoc: {1}", DateTime.Now.ToString("s"), filename);
				} catch (Exception ex) {
					retDoc.errorno = 500;
					retDoc.errorDesc = "Unexpected server error";
					Console.WriteLine("{0} - ReadDoc error: {1}", DateTime.Now.ToString("s"), filename);
				}
			} else {
				retDoc.errorDesc = "File not found";
				retDoc.errorno   = 404;
				Console.WriteLine("{0} - ReadDoc, not found: {1}", DateTime.Now.ToString("s"), filename);
			}
			return retDoc;
		}

		// ----------------------------------------------------------------------------------------
		private String getTextFromDocument(Byte[] bytes, String filename) {
			// Tika runs first. If its metadata says EmptyParser, meaning it found no parser, the
			// IFilter reader is tried using the extension of filename. When the metadata key is
			// missing, the Tika text is kept.
			Boolean useTika = true;
			String text = "";

			//Create text extractor.
			var textExtractor = new TikaOnDotNet.TextExtraction.TextExtractor();

			//Extract from a stream.
			var result = textExtractor.Extract(bytes);
			if (result.Metadata.ContainsKey("X-Parsed-By")) {
				useTika = result.Metadata["X-Parsed-By"] != "org.apache.tika.parser.EmptyParser";
			}
			if (useTika) {
				text = result.Text;
			} else {
				text = getTextIFilter(bytes, filename);
			}

			return text;
		}

		private static String getTextIFilter(Byte[] bytes, String filename) {
			// Reads from memory, so no temp file is needed. Failures come back as text starting
			// with "Exception:" rather than being thrown.
			String text = "";
			try {
				using (TextReader reader = new IFilterTextReader.FilterReader(new MemoryStream(bytes), Path.GetExtension(filename), false)) {
					text = reader.ReadToEnd();
				}
			} catch (Exception ex) {
				if (ex.Message.StartsWith("no filter defined")) {
					text = "Exception: No IFilter defined for " + Path.GetExtension(filename);
				} else {
					text = "Exception: " + ex.Message;
				}
			}

			return text;
		}

		private static String getTextIFilterEpo(Byte[] bytes, String filename) {
			// The bytes are written to filename for the filter to read and are removed in finally,
			// whether or not reading succeeds.
			File.WriteAllBytes(filename, bytes);
			String text;
			try {
				using (TextReader reader = new EPocalipse.IFilter.FilterReader(filename)) {
					text = reader.ReadToEnd();
				}
			} catch (Exception ex) {
				if (ex.Message.StartsWith("no filter defined")) {
					text = "Exception: No IFilter defined for " + Path.GetExtension(filename);
				} else {
					text = "Exception: " + ex.Message;
				}
			} finally {
				File.Delete(filename);
			}

			return text;
		}

		// ----------------------------------------------------------------------------------------
		public Doc Delete(string customer, string datadir, String id) {
			// A leading "-" forces deletion of every version. Otherwise the reference count
			// decides whether the files go or only this link is removed.
			DocStorage dst = new DocStorage(customer, datadir);
			Doc retDoc = new Doc() { docID = id, custID = customer };
			if (!validateApiKey(retDoc)) {
				return retDoc;
			}

			String encHB = Request.Headers.GetValues("X-enc").First();
			String apiKey = Request.Headers.GetValues("X-Api-Key").First();
			String dataEncPassword = LorraTia.Common.HBCrypt.HB_DecryptBase64(encHB, obs);

			if (dataEncPassword.Length == 0) {
				dataEncPassword = defEncPwd;
			}

			// From here on the default password is used whatever X-enc held.
			dataEncPassword = defEncPwd;

			var delPackageId = false;
			if (id.StartsWith("-")) {
				delPackageId = true;  // FORCE DELETE
				id = id.Substring(1);
			}

			String newId = dst.SrcTableIdToLawServiceId(id);
			if (newId.StartsWith("Error:")) {
				retDoc.errorno   = 500;
				retDoc.errorDesc = newId;
				Console.WriteLine("{0} - File delete error: {1}", DateTime.Now.ToString("s"), id);
			} else {
				String packageId         = String.Empty;
				if (newId.Contains(".")) {
					packageId = newId.Substring(0, newId.IndexOf('.'));
				} else {
					packageId = newId;
				}
				String errorDesc         = "";
				Boolean keptByOtherRefs  = false;

				// A count of 1 deletes everything. Above 1, only this reference is removed and the
				// files stay. At 0 or below nothing is deleted, and the result then rests on
				// errorDesc from getDocRefCount.
				if (!delPackageId) {
					int refCount = dst.getDocRefCount('*', packageId, out errorDesc);

					// if getDocRefCount, returns: 1 this is the only reference to this doc
					if (refCount == 1) {
						delPackageId = true;
					}
					// if getDocRefCount return a value > 1 this means at least there is another ref
					// to this ID.
					else if (refCount > 1 && dst.deleteDoc(false, id[0], id.Substring(1), packageId, out errorDesc) >= 0) {
						errorDesc = "Success(document referenced by other links and thus not deleted)";
						keptByOtherRefs = true;
					}
				}

				if (delPackageId) {
					DocFileStorage dfs = new DocFileStorage(customer, datadir, newId, dataEncPassword);
					// When the highest version can't be read, up to 100 versions are attempted.
					int maxVersion = dst.getDocMaxVersion(packageId, out errorDesc);
					if (maxVersion < 0) {
						maxVersion = 100;
					}
					dfs.DeleteAllVersions(maxVersion);

					dst.deleteDoc(true, id[0], id.Substring(1), packageId, out errorDesc);
				}

				// The result is success when the document was kept for other references or no
				// error text came back. Any text is appended after "OK : ".
				if (keptByOtherRefs || errorDesc.Length == 0) {
					retDoc.errorno = 0;
					retDoc.errorDesc = "OK";
					if (errorDesc.Length > 0) retDoc.errorDesc += " : " + errorDesc;
					
					if (delPackageId)       Console.WriteLine("{0} - File deleted - all versions: {1}",    DateTime.Now.ToString("s"), newId); 
					else                    Console.WriteLine("{0} - File not deleted - multiple refs: {1}", DateTime.Now.ToString("s"), newId);
				} else {
					retDoc.errorDesc = errorDesc;
					retDoc.errorno = 500;
					Console.WriteLine("{0} - File delete, error: {1}, {2}", DateTime.Now.ToString("s"), newId, errorDesc);
				}
			}
			return retDoc;
		}

		// ----------------------------------------------------------------------------------------
		private Doc DeleteAllVersions(string customer, string datadir, String id, Doc par) {
			// Returns the document content in retDoc before deleting its plain, ".k" and ".o"
			// files. File.Delete does not throw for a missing file, so a failure is only reported
			// if the plain or ".k" file still exists.
			Doc retDoc = new Doc() { docID = id, custID = customer };

			String encHB = Request.Headers.GetValues("X-enc").First();
			String apiKey = Request.Headers.GetValues("X-Api-Key").First();
			String dataEncPassword = LorraTia.Common.HBCrypt.HB_DecryptBase64(encHB, obs);
			if (dataEncPassword.Length == 0) {
				dataEncPassword = defEncPwd;
			}

			dataEncPassword = defEncPwd;

			String folderToCheck;
			String filename = buildPath(customer, datadir, id);
			folderToCheck = Path.GetDirectoryName(filename);
			if (File.Exists(filename) || File.Exists(filename + ".k")) {
				var deleteSuccess = true;
				if (File.Exists(filename + ".k")) {
					try {
						Byte[] decrypted = File.ReadAllBytes(filename + ".k");
						decrypted = DecryptText(decrypted, dataEncPassword);
						String text = Convert.ToBase64String(decrypted);
						retDoc.doc = text;
						retDoc.len = decrypted.Length;
					} catch (Exception ex) {
					}
				} else if (File.Exists(filename)) {
					try {
						Byte[] read = File.ReadAllBytes(filename);
						String text = Convert.ToBase64String(read);
						retDoc.doc = text;
						retDoc.len = read.Length;
						retDoc.errorno = 0;
					} catch (Exception ex) {
						Console.WriteLine("{0} - File delete read error: {1}", DateTime.Now.ToString("s"), filename);
					}
				}
				try {
					File.Delete(filename);
				} catch (Exception ex) {
					deleteSuccess = false;
				}
				try {
					File.Delete(filename + ".k");
				} catch (Exception ex) {
					deleteSuccess = false;
				}
				try {
					File.Delete(filename + ".o");
				} catch (Exception ex) {
					deleteSuccess = false;
				}
				if (!deleteSuccess && (File.Exists(filename) || File.Exists(filename + ".k"))) {
					retDoc.errorDesc = "Could not delete file";
					retDoc.errorno   = 500;
					Console.WriteLine("{0} - File delete error, can't delete file: {1}", DateTime.Now.ToString("s"), filename);
				} else {
					retDoc.errorno = 0;
					retDoc.errorDesc = "OK";
					Console.WriteLine("{0} - File deleted: {1}", DateTime.Now.ToString("s"), filename);
				}
			} else {
				retDoc.errorDesc = "File not found";
				retDoc.errorno   = 404;
				Console.WriteLine("{0} - File delete, not found: {1}", DateTime.Now.ToString("s"), filename);
			}

			// Got to delete empty folders
			try {
				// Prunes up to three empty levels: the document's bucket folder, then datadir,
				// then the customer folder. Any error, including a folder that doesn't exist after
				// a 404, is ignored.
				if (IsDirectoryEmpty(folderToCheck)) {
					Directory.Delete(folderToCheck);
					folderToCheck = Path.GetDirectoryName(folderToCheck);
					if (IsDirectoryEmpty(folderToCheck)) {
						Directory.Delete(folderToCheck);
						folderToCheck = Path.GetDirectoryName(folderToCheck);
						if (IsDirectoryEmpty(folderToCheck)) {
							Directory.Delete(folderToCheck);
						}
					}
				}
			} catch (Exception ex) {
			}
			return retDoc;
		}

		// ----------------------------------------------------------------------------------------
		private Boolean IsDirectoryEmpty(String path) {
			// Throws if path does not exist. Callers rely on a surrounding catch.
			return !Directory.EnumerateFileSystemEntries(path).Any();
		}

		// ----------------------------------------------------------------------------------------
		internal static byte[] EncryptText(Byte[] input, String password, String filename) {
			// The UTF-8 password is hashed to 32 bytes, which then feed PBKDF2 in AES_Encrypt.
			// DecryptText must use the same steps for the key to match.
			Byte[] pwdBytes = System.Text.Encoding.UTF8.GetBytes(password);
			// Hash the password with SHA256
			pwdBytes = SHA256.Create().ComputeHash(pwdBytes);

			return AES_Encrypt(input, pwdBytes);
		}

		internal static byte[] DecryptText(byte[] input, string password) {
			Byte[] pwdBytes = System.Text.Encoding.UTF8.GetBytes(password);
			// Hash the password with SHA256
			pwdBytes = SHA256.Create().ComputeHash(pwdBytes);

			return AES_Decrypt(input, pwdBytes);
		}

		/// <summary>
		/// Output is the 16-byte IV followed by CBC ciphertext with the default PKCS7 padding. The
		/// key comes from PBKDF2 with 1000 iterations and a fixed salt at AesManaged's default key
		/// size. For example, 100 input bytes pad to 112, giving 128 bytes out.
		/// </summary>
		private static byte[] AES_Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes) {
			byte[] encryptedBytes = null;

			// The salt bytes must be at least 8 bytes.
			var saltBytes = Encoding.UTF8.GetBytes("<salt-placeholder>");

			using (MemoryStream ms = new MemoryStream()) {
				using (AesManaged AES = new AesManaged()) {
					Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
					AES.Key = key.GetBytes(AES.KeySize / 8);
					AES.Mode = CipherMode.CBC;
					ms.Write(AES.IV, 0, AES.IV.Length);  // Write Initialisation vector
					using (CryptoStream cs = new CryptoStream(ms, AES.CreateEncryptor(), CryptoStreamMode.Write)) {
						cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
						// Close writes the final padded block before ToArray. ToArray still works
						// after the MemoryStream has been closed.
						cs.Close();
					}
					encryptedBytes = ms.ToArray();
				}
			}
			return encryptedBytes;
		}

		/// <summary>
		/// Treats the first 16 bytes as the IV and decrypts the rest. It rebuilds the key exactly
		/// as AES_Encrypt does. Input shorter than the IV makes Array.Copy throw, and a wrong
		/// password normally fails with a CryptographicException on padding.
		/// </summary>
		private static byte[] AES_Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes) {
			byte[] decryptedBytes = null;

			var saltBytes = Encoding.UTF8.GetBytes("<salt-placeholder>");
			
			using (var ms = new MemoryStream()) {
				using (AesManaged AES = new AesManaged()) {
					var ivAfterDeCrypt = AES.BlockSize / 8;
					var tempiv = new byte[AES.IV.Length];
					Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
					AES.Key = key.GetBytes(AES.KeySize / 8);

					//read iv from the cipher text (ie: encrypted string).  
					Array.Copy(bytesToBeDecrypted, 0, tempiv, 0, AES.IV.Length);
					AES.IV = tempiv;
					AES.Mode = CipherMode.CBC;

					using (var cs = new CryptoStream(ms, AES.CreateDecryptor(), CryptoStreamMode.Write)) {
						cs.Write(bytesToBeDecrypted, tempiv.Length, bytesToBeDecrypted.Length - tempiv.Length);
						cs.Close();
					}
					decryptedBytes = ms.ToArray();
				}
			}
			return decryptedBytes;
		}


		/// <summary>
		/// Request and response body for every action. doc carries base64 content, len is the byte
		/// length, and errorno uses 0 or an HTTP-style code.
		/// </summary>
		public class Doc {
			public String docID, custID, datadir;		// std URL params
			public Int32  len, errorno;
			public String errorDesc, doc, db, name, text, enc;
			public Int32 chunkSize, chunkNumber;
			public string chunkHash;
            public string requestId;
            public string svcVersion;
            public string svcFlavor;
		}
	}
}
