/*
 * Handles template package versions: fetching them, downloading and extracting their content,
 * preparing files for editing, reading their variables and building answer files.
 * GetContentFilesAsync downloads a version's zip into the temp folder and extracts it into a
 * folder named after the id. CopyContentFilesForEditing works on that same folder: it strips
 * manifest and script files and copies the rest into the answer templates folder, so it relies on
 * GetContentFilesAsync having run for the same id. Variables come either from the API or from the
 * manifest XML files of an extracted package, and the second route drops names it has already
 * seen. Failures are rethrown as HotDocsServiceException with TPVS codes, except in
 * GetMainFileFromManifest, which logs the error and returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Data;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;
using LorraTia.HotDocsAdvance.Library.Util;

namespace LorraTia.HotDocsAdvance.Library
{
    public static class TemplatePackageVersionService
    {
        // Get All

        public static async Task<ICollection<TemplatePackageVersion>> GetAllAsync(string token, ITemplatePackageVersionRepo TemplatePackageVersionRepo
                                                                            , Settings settings, PagingFilter pagingFilter, ILog log = null)
        {
            try
            {
                // Unlike the other methods here, this one takes the token from the caller instead
                // of fetching one.
                return await TemplatePackageVersionRepo.GetAllAsync(token, new RepositoryCRUD(), settings, pagingFilter, log);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Version Service: Get All Error", ex) { ResourceReferenceProperty = "Method: GetAllAsync; Generic Catch Block", ErrorNumberReferenceProperty = "TPVS07" }; }
        }


        // Get One

        public static async Task<TemplatePackageVersion> GetAsync(Guid id, ITemplatePackageVersionRepo TemplatePackageVersionRepo, Settings settings, ILog log = null)
        {
            try
            {
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                return await TemplatePackageVersionRepo.GetAsync(id, token, new RepositoryCRUD(), settings, log);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Version Service: Get One Error", ex) { ResourceReferenceProperty = "Method: GetAsync; Generic Catch Block", ErrorNumberReferenceProperty = "TPVS08" }; }
        }



        // Other Actions

        public static async Task<string> GetContentFilesAsync(Guid id, ITemplatePackageVersionRepo TemplatePackageVersionRepo, Settings settings, ILog log = null)
        {
            try
            {

                // This manages managing the file name parts of the download and making this file available to View or Download

                //Get the document

                String fileName = String.Format("response_{0}.zip", id);
                var localInstallationLocation = settings.Dir_AnswerTemplates;
                var localAppPath = settings.Dir_TempFiles;
                // The download lands at Dir_TempFiles/response_{id}.zip and is extracted to
                // Dir_TempFiles/{id}; CopyContentFilesForEditing later reads the same {id} folder.
                String filePath = Path.Combine(localAppPath, fileName);
                //Extract
                string extractDir = Path.Combine(localAppPath, id.ToString());

                //write file to downloads
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);

                // The repository writes the downloaded zip to filePath, and the extraction below
                // reads from that path, so this call has to finish first.
                await TemplatePackageVersionRepo.GetContentFilesAsync(id, token, new RepositoryCRUD(), settings, filePath, fileName, log);

                //Open it up, make it available for view and download

                Directory.CreateDirectory(extractDir);
                //Get all the Files & Directories

                DirectoryInfo di = new DirectoryInfo(extractDir);
                // Keeps the FileInfo objects collected before renaming, so that the delete pass
                // runs over exactly those files.
                List<FileInfo> temp = new List<FileInfo>();

                // Must rename them twice in order to get around using a hardcoded file type extension and still have Windows allow you to open the file!  

                foreach (FileInfo fi in di.GetFiles())
                {
                    // Each file is renamed before it is deleted and the loop waits until it is
                    // really gone, so that ExtractToDirectory below does not collide with a file
                    // whose delete is still pending. The file list is taken before any rename,
                    // so renamed files are not walked again.
                    fi.Rename(fi.Name + ".x");
                    temp.Add(fi);
                }
                foreach (FileInfo fi in temp)
                {
                    // Each delete blocks until the file is confirmed gone before the next one
                    // starts.
                    DeleteFileWithDeletionCheck(fi);
                }
                // Subfolders left from an earlier download would make the extraction collide too.
                foreach (DirectoryInfo sub in di.GetDirectories())
                {
                    // The recursive delete removes each subfolder together with everything inside
                    // it.
                    sub.Delete(true);
                }
                System.IO.Compression.ZipFile.ExtractToDirectory(filePath, extractDir);

                // Only top-level files are renamed here, turning each %20 in a name back into a
                // space, while files in subfolders keep their names. Example: My%20Template.docx
                // becomes My Template.docx.
                foreach (FileInfo fi in di.EnumerateFiles())
                {
                    fi.Rename(fi.Name.Replace("%20", " "));
                }

                // Returns the extraction folder, not the zip path; the downloaded zip is left in
                // Dir_TempFiles.
                return extractDir;
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Version Service: Get All Error", ex) { ResourceReferenceProperty = "Method: GetContentFilesAsync; Generic Catch Block", ErrorNumberReferenceProperty = "TPVS09" }; }
        }

        /// <summary>
        /// Deletes the file and then checks Exists every 100 ms until the file system reports the
        /// file gone, blocking the calling thread the whole time. Refresh is needed because
        /// FileInfo caches its state. A file that is already missing at the start is left alone,
        /// and the method returns at once.
        /// </summary>
        public static void DeleteFileWithDeletionCheck(FileInfo fi)
        {
            if (fi.Exists)
            {
                fi.Delete();
                fi.Refresh();
                while (fi.Exists)
                {
                    System.Threading.Thread.Sleep(100);
                    fi.Refresh();
                }
            }
        }
        public static string CopyContentFilesForEditing(Guid id, ITemplatePackageVersionRepo TemplatePackageVersionRepo, Settings settings, ILog log = null)
        {

            var localInstallationLocation = settings.Dir_AnswerTemplates;
            string extractDir = Path.Combine(settings.Dir_TempFiles, id.ToString());
            // Path.Combine with a single element returns that element unchanged, so the
            // destination is the answer templates folder itself.
            string destinationFilePath = Path.Combine(new string[] { localInstallationLocation});
            try
            {
                // Remove unneeded files
                if (log != null)
                {
                    log.Write("CopyContentFilesForEditing: Remove unneeded files (or remove files that does not contain the template name");                 
                }
                // File.Delete does not throw when the file is missing, so these removals succeed
                // whether or not the package held each file. The folder itself must exist, though.
                File.Delete(Path.Combine(extractDir, "VariableManifest.json"));
                File.Delete(Path.Combine(extractDir, "[Content_Types].xml"));
                File.Delete(Path.Combine(extractDir, Settings.manifestFileName));
                DirectoryInfo di = new DirectoryInfo(extractDir);
                // Script files and per-template .manifest.xml files are removed as well, so only
                // template content is left to copy.
                var files = di.EnumerateFiles("*.js");
                foreach (var file in files)
                {
                    file.Delete();
                }
                files = di.EnumerateFiles("*.manifest.xml");
                foreach (var file in files)
                {
                    file.Delete();
                }

                MSWordUtil msWordUtil = new MSWordUtil();

                // Look for files that are currently open - don't copy these files, and throw exception to user
                foreach (FileInfo file in di.EnumerateFiles())
                { 
                    // The check is made on the destination copy, not on the extracted file,
                    // because the destination copy is the one that would be overwritten.
                    string destDirFileName = Path.Combine(destinationFilePath, file.Name);
                    string reason;
                    // Every file is checked before any copy starts, so a single open file stops
                    // the operation with nothing copied.
                    if (msWordUtil.IsFileOpen(destDirFileName, out reason))
                    {
                        if (log != null)
                        {
                            log.Write("Error copying template content files for editing.  File is in use.");
                        }
                        if (log != null)
                        {
                            log.Write("True IsFileOpen error: " + reason);
                        }
                        // This exception is thrown inside the try, so callers receive it as the
                        // inner exception of the TPVS15 wrapper below.
                        throw new HotDocsServiceException("Error copying template content files for editing.  File is in use. ") { ResourceReferenceProperty = "Method: CopyContentFilesForEditing", ErrorNumberReferenceProperty = "TPVS14" };

                    }

                }


                foreach (FileInfo file in di.EnumerateFiles())
                {
                    string destDirFileName = Path.Combine(destinationFilePath, file.Name);
                    // Passing true for overwrite replaces any file of the same name already in the
                    // destination.
                    file.CopyTo(destDirFileName , true);
                }


                return destinationFilePath;
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Version Service: Error Transfering Files.  ", ex) { ResourceReferenceProperty = "Method: CopyContentFilesForEditing; Generic Catch Block", ErrorNumberReferenceProperty = "TPVS15" }; }
        }


        public static async Task<ICollection<WorkItemVariable>> GetTemplateVariablesAsync(Guid id, ITemplatePackageVersionRepo TemplatePackageVersionRepo, Settings settings, ILog log = null)
        {
            try
            {
                var listOfWorkItemVariables = new List<WorkItemVariable>();
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                TemplatePackageVersionVariableData tpvVariables = await TemplatePackageVersionRepo.GetVariableData(id, token, new RepositoryCRUD(), settings, log);
                // A null variable set is turned into an explicit error. Because it is thrown
                // inside the try, the catch below wraps it again, using the same TPVS08 code.
                if (tpvVariables == null)
                {
                    throw new HotDocsServiceException("Template Package Version Service: Get Template Variables from API Error. Template returned no variables.  This can happen when template is uploaded from a version of Author before v1.176") { ResourceReferenceProperty = "Method: GetAsync; Generic Catch Block", ErrorNumberReferenceProperty = "TPVS08" }; 
                }
                // Each API variable becomes one WorkItemVariable carrying its name and type.
                // Duplicate names are kept here, unlike in GetTemplateVariables.
                foreach (Variable variable in tpvVariables.variables)
                {
                    listOfWorkItemVariables.Add(new WorkItemVariable() { Name = variable.name, Type = variable.type });
                }
                return listOfWorkItemVariables;
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Version Service: Get Template Variables from API Error", ex) { ResourceReferenceProperty = "Method: GetAsync; Generic Catch Block", ErrorNumberReferenceProperty = "TPVS08" }; }
        }


        // Below are used to go through package files and manifest to get variables -- use for creating interview
        public static ICollection<WorkItemVariable> GetTemplateVariables(string templatePackagePathExtracted, Settings settings, ILog log = null)
        {
            try
            {
                // The sub-manifest names come back with spaces encoded as %20, and GetVariableList
                // decodes them again before it opens each file.
                List<String> listOfManifests = GetManifestFileList(templatePackagePathExtracted, Settings.manifestFileName);
                List<WorkItemVariable> list = new List<WorkItemVariable>();

                // Manifests are processed in list order, so when two of them declare the same
                // variable name, the type from the first one is kept.
                foreach (String manifestName in listOfManifests)
                {
                    // Get all variables of each manifest and add to the list
                    list.AddUnique(GetVariableList(templatePackagePathExtracted, manifestName));
                }
                return list;
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Version Service: Get Template Variables from Document Files Error", ex) { ResourceReferenceProperty = "Method: GetTemplateVariables; Generic Catch Block", ErrorNumberReferenceProperty = "TPVS10" }; }
        }
        /// <summary>
        /// Appends each item whose Name is not already in self, comparing with ordinal string
        /// equality. Because self grows as the loop runs, duplicates within items are dropped as
        /// well. Example: if self holds A and items are A, B, B, only one B is added. The work
        /// grows with the product of the two counts.
        /// </summary>
        private static void AddUnique(this IList<WorkItemVariable> self, IEnumerable<WorkItemVariable> items)
        {
            foreach (var item in items)
            {
                bool unique = true;
                foreach (var itm in self)
                {
                    if (item.Name == itm.Name)
                    {
                        unique = false;
                    }
                }
                if (unique)
                {
                    self.Add(item);
                }
            }
        }

        // supporting function for GetVariables (above)

        private static List<String> GetManifestFileList(string extractDir, string manifestFileName)
        {
            try
            {
                DataSet ds = new DataSet();
                List<String> listOfManifests = new List<String>();

                StringBuilder sb = new StringBuilder(512);
                sb.Append("List of SUB-MANIFESTS");
                sb.Append(System.Environment.NewLine);

                // DataSet.ReadXml infers tables from element names, so each file element in the
                // manifest becomes a row of a table named file with a fileName column.
                ds.ReadXml(Path.Combine(extractDir, manifestFileName));

                // A manifest with no file elements has no file table, so Tables returns null and
                // the loop throws; the catch rethrows that as TPVS11.
                foreach (DataRow from in ds.Tables["file"].Rows)
                {
                    String fileRow = from["fileName"].ToString();

                    // Contains is a case-sensitive substring test, so a plain manifest.xml and
                    // names such as x.manifest.xml both qualify.
                    if (fileRow.Contains("manifest.xml"))
                    {
                        //Add the names of the manfiest into a array. We will loop through array later to find variables
                        listOfManifests.Add(fileRow.Replace(" ", "%20"));

                        //for debugging list all files
                        sb.Append("Manifest: " + fileRow + ";  ");
                        sb.Append(System.Environment.NewLine);
                    }
                }
                return listOfManifests;
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Version Service: Error getting manifest list", ex) { ResourceReferenceProperty = "Method: GetManifestFileList; Generic Catch Block", ErrorNumberReferenceProperty = "TPVS11" }; }
        }

        /// <summary>
        /// Returns the fileName of the mainTemplate entry in the given manifest. A manifest with no
        /// mainTemplate rows yields an empty string.
        /// </summary>
        public static String GetMainFileFromManifest(string extractDir, string manifestFileName, ILog log = null)
        {
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml(Path.Combine(extractDir, manifestFileName));
                if (log != null)
                {
                    log.Write("GetMainFileFromManifest(): got filename from manifest.  " + Path.Combine(extractDir, manifestFileName));
                }
                string mainFileName = ""; ;
                // If there are several mainTemplate rows, each one overwrites mainFileName, so the
                // last row wins.
                foreach (DataRow from in ds.Tables["mainTemplate"].Rows)
                {
                    mainFileName= from["fileName"].ToString();
                }

                return mainFileName;
            }
            catch (Exception ex)
            { 
                // Joins the outer message and the inner message, if there is one, with two spaces
                // for the log entry.
                string message = ex.Message + (ex.InnerException?.Message != null ? "  " + ex.InnerException?.Message : "");
                if (log != null)
                {
                    log.Write("GetMainFileFromManifest(): Error. " + message);
                }

                // The error is not rethrown: callers get an empty string and have to treat it as
                // no main file found.
                return "";
            }
        }
        private static List<WorkItemVariable> GetVariableList(string extractDir, string manifestFileName)
        {
            try
            {
                DataSet ds = new DataSet();
   
                //special handling for spaces replaced by %20 in file names
                manifestFileName = HttpUtility.UrlDecode(manifestFileName);
                // The name has already been URL-decoded at this point, which reverses the %20
                // encoding added by GetManifestFileList, so the real file on disk is the one
                // opened.
                ds.ReadXml(Path.Combine(extractDir, manifestFileName));

                List<WorkItemVariable> listOfVariables = new List<WorkItemVariable>();
                // Each variable element becomes one WorkItemVariable, with its name and type
                // columns read as strings.
                foreach (DataRow from in ds.Tables["variable"].Rows)
                {
                    WorkItemVariable wiVariable = new WorkItemVariable();
                    wiVariable.Name = from["name"].ToString();
                    wiVariable.Type = from["type"].ToString();
                    listOfVariables.Add(wiVariable);
                }
                return listOfVariables;
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Version Service: Error getting variable list from manifests", ex) { ResourceReferenceProperty = "Method: GetVariableList; Generic Catch Block", ErrorNumberReferenceProperty = "TPVS12" }; }
        }

        // Supporting function for CreateAnswerFile()

        public static string CreateAnswerFile(Guid templatePackageVersionId, Settings settings, WorkItemVariableAnswerSet workItemVariableAnswerSet
                                        , string templatePackagePathExtracted, string answerFileName = "")
        {
            try
            {
                // Delegates to AnswerFileCreate and only adds the TPVS13 wrapping of failures.
                return AnswerFileCreate.CreateAnswerFile(templatePackageVersionId, settings, workItemVariableAnswerSet
                                        , templatePackagePathExtracted, answerFileName);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Version Service: Error creating answer file.", ex) { ResourceReferenceProperty = "Method: CreateAnswerFile; Generic Catch Block", ErrorNumberReferenceProperty = "TPVS13" }; }
        }
        public static string CreateAnswerFileFromAPI(WorkItemVariableAnswerSet workItemVariableAnswerSet
                                , List<WorkItemVariable> wiVars)
        {
            try
            {
                // Same delegation for the API-based answer file, and it reuses code TPVS13.
                return AnswerFileCreate.CreateAnswerFileFromAPI(workItemVariableAnswerSet, wiVars);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Version Service: Error creating answer file.", ex) { ResourceReferenceProperty = "Method: CreateAnswerFile; Generic Catch Block", ErrorNumberReferenceProperty = "TPVS13" }; }
        }


    }
}
