/*
 * Relays a chunked document upload from a staff client to an outside upload service and, at the
 * end, saves the document record. Both endpoints follow one pattern: InitializeDomain checks the
 * caller for document insert and fills the UserViewModel, then the work is done. Any failure,
 * including a refused initialisation, becomes a 500 whose body is the JSResponse. PostToDocUpload
 * does all outbound HTTP using the two service settings. The client posts each chunk to upload,
 * keeping the ids it gets back, then posts uploadend; the record is saved only after the service
 * has accepted that end call.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Document.Model;
using LorraTia.Domain.Document.Service;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Web.Http;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// The staff document calls of the relay client (031): a chunked upload. Each chunk and the end
    /// of an upload are handed on to the document upload service (settings AzureDocUploadUrl and
    /// AzureDocUploadCode); the end also records the document for its matter or contact.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/documents/v{version:regex(1|2)}")]
    public class DocumentController : ApiController
    {
        public ManageDomain manageDomain = new ManageDomain();
        private Logger log = Logger.Instance;
        private AppSettingsStore store = AppSettingsStore.Instance;

        /// <summary>
        /// One chunk of a document as raw bytes, with the headers StartPosition, EndPosition,
        /// MatterUid and ContactUid. The model of the reply is the chunk id the upload service gives,
        /// which the end of the upload lists.
        /// </summary>
        [Route("~/api/documents/v{version:regex(1|2)}/upload")]
        [HttpPost]
        public JSResponse<string> PostUpload()
        {
            JSResponse<string> rtn = new JSResponse<string>();
            // Starts empty and is filled by InitializeDomain through ref, so the start log uses
            // the view model's default log level.
            UserViewModel uvm = new UserViewModel();

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "DocumentController Upload Request Start" });
            try
            {
                ClaimsPrincipal principal = this.User as ClaimsPrincipal;
                // Passes the Document domain, the insert level, the three allowed client ids and a
                // StatModel; false means the call is refused.
                if (!manageDomain.InitializeDomain<string>(ref uvm, principal, this.Request, AuthDomain.Document, AuthLevel.Insert,
                    new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel { type = "C", optionId = "W_DOCUMENT" }, rtn))
                {
                    rtn.success = false;
                    rtn.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);
                    // Thrown inside the try, so the catch below runs as well: the reply finally
                    // sent holds an initializationError entry and an apiError entry, under a 500.
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                // Reads the whole request body into memory, blocking on .Result, and forwards it
                // with the four named headers copied from this request; the service's answer text
                // becomes the model as it is.
                rtn.model = PostToDocUpload("upload", new ByteArrayContent(Request.Content.ReadAsByteArrayAsync().Result),
                    "StartPosition", "EndPosition", "MatterUid", "ContactUid");
                rtn.success = true;
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "DocumentController Upload Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                rtn.success = false;
                List<string> details = new List<string>();
                details.Add("Failed to Add Data");
                details.Add(ex.Message);
                // Only one level of inner exception is reported.
                if (ex.InnerException != null) details.Add(ex.InnerException.Message);
                rtn.error.Add("apiError", details);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.error, logLevelOfLogger = uvm.logLevel, message = "DocumentController Upload Request Failure", ex = ex, username = uvm.user.webUserID });
                rtn.paging = null;

                // The JSResponse is wrapped in an HttpError so the client reads its success flag
                // and error entries from the 500 body.
                var message = new HttpError();
                message.Add("message", rtn);
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }
            return rtn;
        }

        /// <summary>
        /// The end of an upload: the upload service puts the listed chunks together into the file,
        /// in the document folder of the matter or contact (its {Abacus} form), and the document is
        /// recorded there.
        /// </summary>
        [Route("~/api/documents/v{version:regex(1|2)}/uploadend")]
        [HttpPost]
        public JSResponse<DocumentModel> PostUploadEnd([FromBody] DocumentUpdateEnd documentUpdateEnd)
        {
            JSResponse<DocumentModel> rtn = new JSResponse<DocumentModel>();
            UserViewModel uvm = new UserViewModel();
            // A fresh document service for each call; it finds the folder and saves the record.
            IManageDocuments manageDocuments = new ManageDocuments();

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "DocumentController UploadEnd Request Start" });
            try
            {
                ClaimsPrincipal principal = this.User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain<DocumentModel>(ref uvm, principal, this.Request, AuthDomain.Document, AuthLevel.Insert,
                    new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel { type = "C", optionId = "W_DOCUMENT" }, rtn))
                {
                    rtn.success = false;
                    rtn.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                // "\\host\Abacus\Docs\...\,{Abacus}\Docs\...\": the folder and the form stored in the document record
                string[] docDirectory = manageDocuments.GetDocDirectory(uvm, documentUpdateEnd.contactId, documentUpdateEnd.matterId, true).Split(',');
                // docDirectory[1] is the {Abacus} form of the folder: for the folder pair above
                // and fileName "a.pdf", fullPath is "{Abacus}\Docs\...\a.pdf". A result with no
                // comma has no [1] and ends in the 500 below.
                DocumentInsertUpdateModel document = new DocumentInsertUpdateModel
                {
                    docName = documentUpdateEnd.fileName,
                    fullPath = docDirectory[1] + documentUpdateEnd.fileName,
                    orgFileName = documentUpdateEnd.fileName,
                    matterUid = documentUpdateEnd.matterId,
                    contactUid = documentUpdateEnd.contactId
                };

                // The record was built first, so docName and orgFileName keep the plain name while
                // the service receives the full stored path in fileName.
                documentUpdateEnd.fileName = document.fullPath;
                // No headers are passed on here and the answer is ignored; a refusal throws, and
                // SaveDocument is then never reached.
                PostToDocUpload("uploadend", new StringContent(JsonConvert.SerializeObject(documentUpdateEnd), Encoding.UTF8, "application/json"));

                // The saved record's model becomes the reply's model.
                DocumentModel response = manageDocuments.SaveDocument(uvm, document, rtn);
                rtn.success = true;
                rtn.model = response;
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "DocumentController UploadEnd Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                rtn.success = false;
                List<string> details = new List<string>();
                details.Add("Failed to Add Data");
                details.Add(ex.Message);
                if (ex.InnerException != null) details.Add(ex.InnerException.Message);
                rtn.error.Add("apiError", details);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.error, logLevelOfLogger = uvm.logLevel, message = "DocumentController UploadEnd Request Failure", ex = ex, username = uvm.user.webUserID });
                rtn.paging = null;

                var message = new HttpError();
                message.Add("message", rtn);
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }
            return rtn;
        }

        /// <summary>
        /// Posts to {AzureDocUploadUrl}/{step}?code={AzureDocUploadCode}, passing on the named headers
        /// of this request, and returns the service's answer; a refusal throws with its text.
        /// </summary>
        private string PostToDocUpload(string step, HttpContent content, params string[] headers)
        {
            // A new HttpClient for each call, disposed once the answer is read.
            using (HttpClient client = new HttpClient())
            {
                // Each header named by the caller is copied by name from the incoming request.
                foreach (string header in headers)
                    client.DefaultRequestHeaders.Add(header, Request.Headers.getHeaderValue(header));
                // The setting's URL gets "/" and the step appended, then the code, escaped with
                // Uri.EscapeDataString so characters such as '+', '&' or '=' stay inside the query
                // value; the call blocks on .Result.
                HttpResponseMessage response = client.PostAsync(store.GetSetting("AzureDocUploadUrl") + "/" + step + "?code=" + Uri.EscapeDataString(store.GetSetting("AzureDocUploadCode")), content).Result;
                // Read before the status check, so a refusal's text can go into the exception.
                string answer = response.Content.ReadAsStringAsync().Result;
                // Any non-2xx status throws, e.g. "Document upload service: 400 " followed by the
                // body; the calling action's catch turns it into a 500.
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException("Document upload service: " + (int)response.StatusCode + " " + answer);
                return answer;
            }
        }
    }
}
