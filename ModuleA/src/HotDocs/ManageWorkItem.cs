/*
 * Drives a document assembly round trip through the template service library. RunSession reads a
 * template's variables, asks the host through IStdComm for field values, builds an answer file,
 * creates a work item and opens an assembly session, then returns the ids in a
 * WorkItemExecutionItems. RunInterview writes those ids into an interview page template, and
 * GetDocList and DownloadDocs use the same work item and session ids to list and fetch the result.
 * DownloadDocs also stamps custom properties into the file through Word automation.
 * RunSessionWithTestData runs the same flow with fixed answers and completes the assembly itself.
 */
using LorraTia.HotDocsAdvance.Library;
using LorraTia.PM.StdComm;
using ModuleA.ZalsaLix;
using ModuleA.Models;
using ModuleA.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Word = Microsoft.Office.Interop.Word;
using ILog = LorraTia.HotDocsAdvance.Library.ILog;

namespace ModuleA.HotDocs
{
    public class ManageWorkItem
    {
        //functions
        public async Task<string> RunInterview(WorkItemExecutionItems workItemExecutionItems, Settings settings)
        {
            // Literals.CallInterview is a page template whose @Model placeholders are replaced one
            // at a time; string.Replace swaps every occurrence, so a placeholder used twice is
            // filled in both places.
            var matterInterview = Literals.CallInterview;
            matterInterview = matterInterview.Replace("@Model.InterviewJsUrl", workItemExecutionItems.InterviewJsUrl);
            matterInterview = matterInterview.Replace("@Model.ServiceMetadataUrl", workItemExecutionItems.ServiceMetadataUrl);
            matterInterview = matterInterview.Replace("@Model.CoreAssemblySessionId", workItemExecutionItems.CoreSessionId);
            // Guids are written in ToString's default hyphenated form.
            matterInterview = matterInterview.Replace("@Model.newAssemblySessionId", workItemExecutionItems.newAssemblySessionIdDoc.ToString());
            matterInterview = matterInterview.Replace("@Model.newWorkItemId", workItemExecutionItems.workItemId.ToString());
            matterInterview = matterInterview.Replace("@Model.newLiveTemplatePackageVersionId", workItemExecutionItems.liveTemplatePackageVersionId.ToString());
            // The script body is inserted last, so any @Model text inside Literals.interviewJs is
            // left as it is and not substituted.
            matterInterview = matterInterview.Replace("#####InterveiwJS", Literals.interviewJs);
            // The whole page, with its session and work item ids, goes to the shared log.
            log.Write(matterInterview);

            
            return matterInterview;
        }

        /// <summary>
        /// Fetches the assembled documents for a session and work item into filepath through the
        /// library, then works only on the first returned path.
        /// </summary>
        public async Task<string> DownloadDocs(Guid newAssemblySessionIdDoc, Guid workItemId, string filename, string filepath, Settings settings)
        {
            var list = await WorkItemService.GetDocument(
                newAssemblySessionIdDoc,
                workItemId,
                filename,
                filepath,
                new AssemblyServiceRepo(),
                settings,
                log);

            // download doc
            var firstFile = list.FirstOrDefault();
            
            var applicationObject = new Word.Application();
            var docs = applicationObject.Documents;
            var doc = docs.Open(firstFile);
            var properties = doc.CustomDocumentProperties;
            var infoType = properties.GetType();
            string propName = string.Empty;
            // set property for update
            propName = "SaveAsFileName";
            string val = firstFile;
            // InvokeMember calls Add on the CustomDocumentProperties collection late-bound, with
            // the arguments name, LinkToContent false, property type and value; SaveAsFileName
            // records the document's own full path.
            infoType.InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, properties, new object[] { propName, false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, val });
            propName = "IsHotDocsForm";
            bool isHotDocsForm = true;
            // IsHotDocsForm is stored as a boolean property set to true.
            infoType.InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, properties, new object[] { propName, false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeBoolean, isHotDocsForm });
            // Now close the document and release the COM objects
            doc.Close(Word.WdSaveOptions.wdSaveChanges);
            // Word is quit after the save, and Process.Start below then opens the saved file with
            // the program associated with its extension.
            applicationObject.Quit();
            // open the doc for user
            Process.Start(firstFile);

            // The message names the first returned path.
            return "Docs downloaded to " + firstFile;
        }

        /// <summary>
        /// Opens the document in Word, reads four built-in properties into a DocProperties and
        /// closes the document without saving.
        /// </summary>
        public DocProperties DocPropertyCheck(string filename, string filepath, Settings settings, ILog log)
        {
            if (log != null)
            {
                log.Write("Testing Edited file version number.");
            }

            // Path.Combine("C:\\Docs", "a.docx") gives C:\Docs\a.docx; if filename is itself a
            // rooted path, that path alone is used.
            string filePathAndName = Path.Combine(filepath, filename);
            var applicationObject = new Word.Application();
            Word.Documents documentListObj = applicationObject.Documents;
            Word.Document document = documentListObj.Open(filePathAndName);
            object customProperties = document.CustomDocumentProperties;
            object builtInProperties = document.BuiltInDocumentProperties;

            var wordInterOp = new WordInterOp();
            // The values read below come from wordInterOp.BuiltInDocumentProperties under these
            // same names, so each name is passed here before it is looked up.
            wordInterOp.SetBuiltInProperty(builtInProperties, "Revision Number");
            wordInterOp.SetBuiltInProperty(builtInProperties, "Title");
            wordInterOp.SetBuiltInProperty(builtInProperties, "Last Save Time");
            wordInterOp.SetBuiltInProperty(builtInProperties, "Last Author");

            var outputObject = new DocProperties();
            // Int32.Parse throws FormatException when the revision value is not a whole number.
            outputObject.RevisionNumber = Int32.Parse(wordInterOp.BuiltInDocumentProperties["Revision Number"]);
            outputObject.Title = wordInterOp.BuiltInDocumentProperties["Title"];
            outputObject.LastSaveTime = wordInterOp.BuiltInDocumentProperties["Last Save Time"];
            outputObject.LastAuthor = wordInterOp.BuiltInDocumentProperties["Last Author"];

            // wdDoNotSaveChanges keeps the check from altering the file, including its revision
            // number and save time.
            document.Close(Word.WdSaveOptions.wdDoNotSaveChanges);
            applicationObject.Quit();

            return outputObject;
        }

        /// <summary>
        /// Lists the documents the library reports for a work item; workItemId is the one that
        /// RunSession returns.
        /// </summary>
        public async Task<ICollection<Document>> GetDocList(Guid workItemId, Settings settings)
        {
            return await WorkItemService.GetDocumentList(workItemId, new AssemblyServiceRepo(), settings, log);
        }

        /// <summary>
        /// Prepares an assembly without completing it: the answers come from the host, and the
        /// returned ids let the caller go on to RunInterview or fetch the documents afterwards.
        /// </summary>
        public async Task<WorkItemExecutionItems> RunSession(ITemplatePackageModel templatePackage, Settings settings, IStdComm stdComm)
        {
            // This is where the magic happens inspired by the API "Implementing an Automated Assembly Loop" guide

            log.Write("Begin Assembly Session.");
            // there appears to be an error in the HD API so we need the below 
            // https://stackoverflow.com/questions/34812448/the-request-was-aborted-could-not-create-ssl-tls-secure-channel
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Work items are created in the first workgroup returned for the 'All Templates'
            // filter; an empty result throws before anything is created.
            log.Write("Assembly: Get All workgroups");
            var filter = new PagingFilter();
            filter.filter = "All Templates";
            var workgroups = await WorkgroupService.GetAllAsync(new WorkgroupRepo(), settings, filter, log);
            var workGroup = workgroups.FirstOrDefault();
            if (workGroup == null)
            {
                throw new ArgumentNullException("'All Templates' workgroup not found");
            }

            log.Write("Assembly: Get variables from the HD API");
            // The list is materialized once because it feeds the host request, the interview check
            // and the answer file.
            List<WorkItemVariable> variableList = (await TemplatePackageVersionService.GetTemplateVariablesAsync(templatePackage.liveTemplatePackageVersionId, new TemplatePackageVersionRepo(), settings, null)).ToList();
            // Each variable is sent with an empty value, and the host's reply carries Name and
            // Value pairs in AbacusFormGen.
            string jsonToConvert = JsonConvert.SerializeObject(ConvertVarListToZalsaLixObj(variableList));
            log.Write("Assembly Session. Data for AL: " + jsonToConvert);

            //Call the Abacus Motor and ask ParentPMCalls if it can provides any data
            log.Write("Assembly: ParentPMCalls.GetFieldValues");
            HDIntResponseGetFieldValues retData = stdComm.GetFieldValues(jsonToConvert);
            // A reply with ok false ends the session before any work item is created.
            if (!retData.ok)
            {
                throw new Exception("AL data transfer did not succeed.");
            }

            // isAssembled is always the inverse of hasInterview and later sets
            // AssembleImmediately.
            templatePackage.hasInterview = IsInterviewRequired(variableList, retData);
            templatePackage.isAssembled = !templatePackage.hasInterview;

            log.Write("Assembly: Variable Answerset work");
            WorkItemVariableAnswerSet answerset = new WorkItemVariableAnswerSet();
            answerset.MatterId = retData.MatterId;
            answerset.AnswerSet = new List<VariableAndAnswer>();
            // Every returned field is copied into the answer set, including fields with empty
            // values.
            foreach (var item in retData.AbacusFormGen)
            {
                VariableAndAnswer variableToAdd = new VariableAndAnswer();
                variableToAdd.Name = item.Name;
                variableToAdd.Value = item.Value;
                answerset.AnswerSet.Add(variableToAdd);
            }
            log.Write("Assembly Session. Deserialized Answerset:", answerset);
            // The answer XML is built from the host values together with the template's variable
            // list.
            string answerFileXml = TemplatePackageVersionService.CreateAnswerFileFromAPI(answerset, variableList);
            log.Write("Assembly Session. Answer File XML: " + answerFileXml);

            //Create and get the Assembly Session Id.
            Guid workItemId = Guid.NewGuid();
            // Name gets a fresh Guid so each work item name differs; Description is the template
            // name cut to 20 characters, so a 32-character name keeps its first 20, a 12-character
            // name stays whole and a null name gives null.
            var workItem = new WorkItemCreate
            {
                Name = "ZalsaLix_" + Guid.NewGuid(),//I added Guid.NewGuid as I think this was causing and error on subsequent assemblies
                Description = templatePackage.Name?.Substring(0, Math.Min(templatePackage.Name.Length, 20)),
                IsPrivateToOwner = false,
                TemplatePackageId = templatePackage.Id,
                WorkGroupId = workGroup.Id,
                AnswerXml = answerFileXml,
                AssembleImmediately = templatePackage.isAssembled// If there is no interview, we can assemble at file creation.
            };

            // The work item is added first, and its id is then passed to BeginWorkItemAssembly,
            // which opens the session under a separately generated id.
            await WorkItemService.AddAsync(
               workItemId,
               workItem,
               new WorkItemRepo(),
               settings,
               log);

            Guid newAssemblySessionIdDoc = Guid.NewGuid();
            // The returned session supplies CoreSessionId and the interview script and metadata
            // URLs that RunInterview writes into the page.
            AssemblySession assemblySessionDoc = await WorkItemService.BeginWorkItemAssembly(
                newAssemblySessionIdDoc,
                workItemId,
                new AssemblyServiceRepo(),
                settings,
                log);

            //continues on the web session


            return new WorkItemExecutionItems() {
                newAssemblySessionIdDoc = newAssemblySessionIdDoc,
                liveTemplatePackageVersionId = templatePackage.liveTemplatePackageVersionId,
                workItemId = workItemId,
                CoreSessionId = assemblySessionDoc.CoreSessionId,
                InterviewJsUrl = assemblySessionDoc.InterviewJsUrl,
                ServiceMetadataUrl = assemblySessionDoc.ServiceMetadataUrl,
                interviewMethod = templatePackage.interviewMethod,
                finalDocPathAndFileName = retData.DNCFileName,// This is terrible I know, but I want to prevent other communication with AL over passing this important global as a function below.
                documentName = templatePackage.Name
            };

        }

        /// <summary>
        /// Counts distinct name matches between host fields with a value and template variables.
        /// </summary>
        bool IsInterviewRequired(List<WorkItemVariable> variableList, HDIntResponseGetFieldValues HDIntResponseGetFieldValues)
        {
            // Only distinct names with a non-empty host value count, so a field sent twice counts
            // once and a null or empty value counts as missing.
            var retData = HDIntResponseGetFieldValues;
            log.Write("Assembly: Check if interview required. Step 1 Comparison. (No AL Communication Req)");
            var matchedVariableList = new List<string>();
            foreach (var retDataItem in retData.AbacusFormGen)
            {
                foreach (var variable in variableList)
                {
                    if (retDataItem.Name == variable.Name && !string.IsNullOrEmpty(retDataItem.Value) && !matchedVariableList.Contains(variable.Name))
                    {
                        matchedVariableList.Add(variable.Name);
                    }
                }
            }

            log.Write("Assembly: Check if interview required. Step 2 Comparison of variable Counts");
            var foundList = retData.AbacusFormGen.Where(y => y.Name == "Debtatty_Fax");

            // An interview is needed whenever some template variable has no filled value: with 5
            // variables and 4 matched, 4 < 5 returns true. If variableList holds a repeated name,
            // the matched count can never reach the list count, so an interview is always
            // required.
            if (matchedVariableList.Count < variableList.Count)
            {
                log.Write("Assembly: interview required.");
                return true;
            } // Else Continue to the assembly code. (Note that we have a very limited set of var to focus on in the interview right now)

            log.Write("Assembly: interview NOT required.");
            return false;
        }

        /// <summary>
        /// Builds the request body for the host: one entry per template variable, in list order,
        /// with Value set to an empty string.
        /// </summary>
        ZalsaLixVariableAnswerSetModel ConvertVarListToZalsaLixObj(List<WorkItemVariable> variableList)
        {
            log.Write("Assembly: Convert Var List To ZalsaLix Obj.");
            ZalsaLixVariableAnswerSetModel AbacusFormGen = new ZalsaLixVariableAnswerSetModel();
            AbacusFormGen.AbacusFormGen = new List<VariableAndAnswer>();

            foreach (var item in variableList)
            {
                AbacusFormGen.AbacusFormGen.Add(new VariableAndAnswer()
                {
                    Name = item.Name,
                    Value = ""
                });
            }

            return AbacusFormGen;
        }
        /// <summary>
        /// Follows the same flow as RunSession, except that the answers come from
        /// TestData.TestData_QTypesNoAux and not from the host, the answer file is built from the
        /// version's content files, and assembly always runs immediately and is completed here.
        /// </summary>
        public async Task<WorkItemExecutionItems> RunSessionWithTestData(ITemplatePackageModel templatePackage, Settings settings)
        {
            // This is where the magic happens inspired by the API "Implementing an Automated Assembly Loop" guide

            // there appears to be an error in the HD API so we need the below 
            // https://stackoverflow.com/questions/34812448/the-request-was-aborted-could-not-create-ssl-tls-secure-channel
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var filter = new PagingFilter();
            filter.filter = "All Templates";
            var workgroups = await WorkgroupService.GetAllAsync(new WorkgroupRepo(), settings, filter, log);
            var workGroup = workgroups.FirstOrDefault();
            if (workGroup == null)
            {
                throw new ArgumentNullException("'All Templates' workgroup not found");
            }
            // The content files text is fetched once and reused for reading variables and for
            // building the answer file.
            string contents = await TemplatePackageVersionService.GetContentFilesAsync(templatePackage.liveTemplatePackageVersionId, new TemplatePackageVersionRepo(), settings, log);

            var templateVariables = TemplatePackageVersionService.GetTemplateVariables(contents, settings, null).ToList();

            WorkItemVariableAnswerSet answerset = TestData.TestData_QTypesNoAux();
            string answerFileXml = TemplatePackageVersionService.CreateAnswerFile(templatePackage.liveTemplatePackageVersionId, settings, answerset, contents, templatePackage.Name);

            //Create and get the Assembly Session Id.
            Guid workItemId = Guid.NewGuid();
            var workItem = new WorkItemCreate
            {
                Name = "ZalsaLix_" + Guid.NewGuid(),//I added Guid.NewGuid as I think this was causing and error on subsequent assemblies
                Description = templatePackage.Name?.Substring(0, Math.Min(templatePackage.Name.Length, 20)),
                IsPrivateToOwner = false,
                TemplatePackageId = templatePackage.Id,
                WorkGroupId = workGroup.Id,
                AnswerXml = answerFileXml,
                AssembleImmediately = true
            };

            await WorkItemService.AddAsync(
               workItemId,
               workItem,
               new WorkItemRepo(),
               settings,
               log);

            Guid newAssemblySessionIdDoc = Guid.NewGuid();
            AssemblySession assemblySessionDoc = await WorkItemService.BeginWorkItemAssembly(
                newAssemblySessionIdDoc,
                workItemId,
                new AssemblyServiceRepo(),
                settings,
                log);

            // DidSessionComplete is the library's result for finishing the active assembly of this
            // work item; the interview URLs and file name stay unset in the result.
            bool DidSessionComplete = await WorkItemService.CompleteActiveWorkItemAssembly(workItemId, new AssemblyServiceRepo(), settings, log);

            return new WorkItemExecutionItems()
            {
                DidSessionComplete = DidSessionComplete,
                newAssemblySessionIdDoc = newAssemblySessionIdDoc,
                CoreSessionId = assemblySessionDoc.CoreSessionId,
                liveTemplatePackageVersionId = templatePackage.liveTemplatePackageVersionId,
                workItemId = workItemId
            };

        }

        /// <summary>
        /// One log is created with each ManageWorkItem instance and is used by every method here
        /// except DocPropertyCheck, which writes to its own ILog argument, and only when that
        /// argument is not null.
        /// </summary>
        public Utilities.Log log = new Utilities.Log();

        //inner classes
        public class DocProperties
        {
            /// <summary>
            /// Only the revision number is parsed; the other values keep the text the property
            /// lookup returned.
            /// </summary>
            public int RevisionNumber { get; set; }
            public string Title { get; set; }
            public string LastAuthor { get; set; }
            public string LastSaveTime { get; set; }
        }
        /// <summary>
        /// Carries ids and URLs from RunSession or RunSessionWithTestData to RunInterview,
        /// DownloadDocs and GetDocList; members that the producing method does not set keep their
        /// default values.
        /// </summary>
        public class WorkItemExecutionItems
        {
            public Guid newAssemblySessionIdDoc { get; set; }
            public string CoreSessionId { get; set; }
            public Guid liveTemplatePackageVersionId { get; set; }
            public Guid workItemId { get; set; }
            public bool DidSessionComplete { get; set; }
            public string InterviewJsUrl { get; set; }
            public string ServiceMetadataUrl { get; set; }
            /// <summary>
            /// Copied unchanged from the template package in RunSession.
            /// </summary>
            public int interviewMethod { get; set; }
            /// <summary>
            /// Taken from the host reply's DNCFileName in RunSession.
            /// </summary>
            public string finalDocPathAndFileName { get; set; }
            public string documentName { get; set; }
        }
    }
}
