/*
 * Installs the desktop authoring application and then points its workspace at the tenant's upload
 * destination. InstallHotDocsAuthor runs the steps in a fixed order: installed check, Word check,
 * license key, setup files, silent install, a second installed check, variable dictionary copy,
 * config download and workspace update. Any failing step stops the run at once.
 * DownloadHDAdvanceConfigFile gets the tenant's config file from the REST API.
 * UpdateWorkSpaceWithConfig reads that file and writes its values into the workspace XML as a new
 * upload destination. Results go back to the caller in an InstallerResult.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using LorraTia.HotDocsAdvance.Library.Util;

namespace LorraTia.HotDocsAdvance.Library
{
    /// <summary>
    /// Stateless; every member takes Settings and an optional ILog, and each log call is skipped
    /// when log is null.
    /// </summary>
    public static class InstallerService
    {
        /// <summary>
        /// log has a default of null; without one nothing is logged.
        /// </summary>
        public static async Task<InstallerResult> InstallHotDocsAuthor(Settings settings, IEnc enc, ILog log = null, string HDLicenseKey = null)
        {
            // The result starts as a success with an empty message list, and each failure branch
            // below sets success to false, adds one message and returns.
            InstallerResult returnValue = new InstallerResult();
            returnValue.success = true;
            returnValue.message = new List<string>();

            log?.Write("Author Installation begun ");
            try
            {
                // An existing install ends the run here as a success, so the license, config and
                // workspace steps are skipped.
                bool IsInstalled = InstallerUtil.IsApplicationInstalled("HotDocs Author");
                if (IsInstalled == true)
                {
                    returnValue.success = true;
                    returnValue.message.Add("Author is installed ");
                    log?.Write("Author is installed ");
                    return returnValue;
                }

                // Setup cannot go on while Word is open, so the run stops before any license or
                // file work.
                if (InstallerUtil.IsWordOpen())
                {
                    returnValue.success = false;
                    returnValue.message.Add("Please close Word and try again.  Word must be closed for the installation to proceed. ");
                    log?.Write("Word is open.  Installation must cease. ");
                    return returnValue;
                }

                //*********************************
                // begin processing the license key
                //*********************************
                // *** we want to determine if a license key has been passed in ***
                bool LicenseKeyPassedIn = (String.IsNullOrWhiteSpace(HDLicenseKey) == false);
                // A key that is passed in is first saved to config, and a failed save stops the
                // run with the error text from WriteLicencekey.
                log?.Write($"Check is Author License Passed In. Result: {LicenseKeyPassedIn}");
                if (LicenseKeyPassedIn == true)
                {
                    // *** If a license key has been passed in, we want to save it in config for future use ***
                    bool SaveLicenseToConfig = InstallerUtil.WriteLicencekey(settings, enc, "HDLicenseKey", HDLicenseKey, log, out string errorMessage);
                    if (SaveLicenseToConfig == false)
                    {
                        returnValue.success = false;
                        returnValue.message.Add(errorMessage);
                        log?.Write($"Save License to config. Result: {SaveLicenseToConfig} {errorMessage}");
                        return returnValue;
                    }
                }

                // - IF there is not a license key passed in, we want to check to see if there is a valid license key in config already
                bool CanInstall = InstallerUtil.CheckLicensekey(settings, enc, "HDLicenseKey", ref HDLicenseKey, log);
                // - IF there is not a license key passed in or in config, we want to exit
                if (CanInstall == false && LicenseKeyPassedIn == false)
                {
                    // Reached only when CheckLicensekey finds no usable key and none was passed
                    // in. A key that was passed in lets the install go on even when the check
                    // returns false. CheckLicensekey takes the key by ref and can replace it with
                    // the stored one.
                    returnValue.success = false;
                    returnValue.message.Add("License Key Required ");
                    log?.Write("License Key Required.");
                    return returnValue;
                }

                // *****************************
                // done processing license key
                // *****************************

                // *** download installation files ***
                // - get operating system
                bool Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;

                // - IF installation files exist in path specified in the config, we want to use them
                string pathToInstallationFile = "";
                // Setup files already at the configured path are used as they are, and the path is
                // chosen by the OS bitness.
                bool FilesDownloaded = InstallerUtil.CheckForSetupFiles(settings, Is64BitOperatingSystem, out pathToInstallationFile);
                log?.Write($"Install files present. Result: {FilesDownloaded}");

                // - IF not, there are no installation files in the config, we want to download them
                if (FilesDownloaded == false)
                {
                    // The download only runs when no local setup files were found, and it returns
                    // the path that the silent install uses.
                    pathToInstallationFile = await InstallerUtil.DownloadSetupFiles(settings, Is64BitOperatingSystem, log);
                    log?.Write("Download Files. Result: " + pathToInstallationFile);
                }

                // *** run installation setup ***
                bool InstallationResult = InstallerUtil.RunSilentInstall(settings, HDLicenseKey, pathToInstallationFile, log, out string installationErrorMessage);
                log?.Write($"Run silent install has completed. Result: {InstallationResult}");
                // The silent install gets the key resolved above, and on failure its own error
                // message is passed to the caller.
                if (InstallationResult == false)
                {
                    returnValue.success = false;
                    returnValue.message.Add(installationErrorMessage);
                    log?.Write("Run silent install Failed. Result: " + installationErrorMessage);
                    return returnValue;
                }

                log?.Write("Checking if Author is installed");
                // The installed check runs again after setup, so a setup that returns true but
                // leaves no installed entry still counts as a failure.
                IsInstalled = InstallerUtil.IsApplicationInstalled("HotDocs Author");
                log?.Write($"Result of Checking if Author is installed: {IsInstalled}");
                if (IsInstalled == false)
                {
                    returnValue.success = false;
                    returnValue.message.Add("Check Registry for Author entries has failed, so Author Installation process has failed.  Please check the Event Logs (Application) for more information. ");
                    log?.Write("Author is installed ");
                    return returnValue;
                }

                // *** copy variable dictionary ***
                log?.Write("Processing variable dictionary.");
                // The variable dictionary must be copied before the config step, and a failed copy
                // stops the run with the copy's message.
                bool CopyResult = InstallerUtil.CopyVariableDictionary(settings, log, out string messageFromCopy);
                if (CopyResult == false)
                {
                    returnValue.success = false;
                    returnValue.message.Add("Copy Variable Dictionary Failed. Result: " + messageFromCopy);
                    log?.Write("Copy Variable Dictionary Failed. Result: " + messageFromCopy);
                    return returnValue;
                }

                // *** download config file ***
                log?.Write("Processing config file.");
                string downloadLocation = await DownloadHDAdvanceConfigFile(settings, log);
                // An empty or whitespace download location counts as a failed download.
                bool ConfigResult = !String.IsNullOrWhiteSpace(downloadLocation);
                log?.Write("HDAuthor config file location: " + downloadLocation);
                if (ConfigResult == false)
                {
                    returnValue.success = false;
                    returnValue.message.Add("Download Config file failed. Location was empty. ");
                    log?.Write("Download Config file failed. Location was empty. ");
                    return returnValue;
                }

                // *** update workspace with config file ***
                log?.Write("Updating config file.");
                // The workspace file is the fixed name AuthorWorkspace.hdw under
                // Dir_AnswerTemplates. The returned path is ignored, so success stays true once
                // this call returns.
                UpdateWorkSpaceWithConfig(Path.Combine(settings.Dir_AnswerTemplates, "AuthorWorkspace.hdw"), downloadLocation, log);
                return returnValue;
            }
            catch (Exception ex)
            {
                // The outer and inner exception messages are joined with two spaces; when there is
                // no inner message, only the outer one is used.
                var address = ex.Message + ((ex.InnerException?.Message != null) ? "  " + ex.InnerException?.Message : "");
                log?.Write($"Installer Service: Install Error: {address}");
                returnValue.success = false;
                returnValue.message.Add("Exception: " + address + " ");
                // The wrapped exception is thrown, so the caller gets it instead of returnValue
                // and the message added above is not returned.
                throw new HotDocsServiceException("Installer Service: Install Error", ex)
                {
                    ResourceReferenceProperty = "Method: GetAllAsync; Generic Catch Block",
                    ErrorNumberReferenceProperty = "US01"
                };
            }
        }

        /// <summary>
        /// Builds the tenant's AuthorConfiguration URI and downloads the file into
        /// Dir_AnswerTemplates. It returns the location reported by the repository, or an empty
        /// string when the download branch is skipped.
        /// </summary>
        public static async Task<String> DownloadHDAdvanceConfigFile(Settings settings, ILog log = null)
        {
            // With a single argument, Path.Combine returns that path unchanged.
            string basePath = Path.Combine(settings.Dir_AnswerTemplates);

            string DownloadUri = "";
            string ConfigFilePath = "";
            string downLoadLocation = "";

            // The tenancy name is the first dot-separated label of the REST API host, so a host
            // with labels a.b.c gives a. A malformed RestApiUrl throws here.
            Uri uri = new Uri(settings.RestApiUrl);
            string tenancyName = uri.Host.Split('.')[0];

            ConfigFilePath = Path.Combine(new string[] { basePath });
            // The request URI is built from the parts RestApiUrl, Tenancies, the tenancy name and
            // AuthorConfiguration.
            DownloadUri = UriUtil.CombineUri(new string[] { settings.RestApiUrl, "Tenancies", tenancyName, "AuthorConfiguration" });


            // CreateDirectory makes any missing folders and does nothing when the folder already
            // exists.
            System.IO.Directory.CreateDirectory(basePath);

            // ConfigFilePath is the same directory as basePath, and File.Exists is false for a
            // directory, so this branch runs whenever the path is not an existing file.
            if (!System.IO.File.Exists(ConfigFilePath))
            {
                string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);
                RepositoryCRUD repositoryCRUD = new RepositoryCRUD();

                // A trailing directory separator is added so the repository call receives a folder path.
                downLoadLocation = await repositoryCRUD.GetContentFilesAsync(Guid.NewGuid(), DownloadUri, settings, ConfigFilePath + Path.DirectorySeparatorChar, authToken, log);
            }

            if (log != null)
            {
                log.Write($"HD Advance config file downloaded to {downLoadLocation} ");
            }
            // Stays empty when the download branch did not run.
            return downLoadLocation;
        }

        /// <summary>
        /// Adds one hd:uploadDestination built from a five-line config file to the workspace XML,
        /// keeps the old workspace as a timestamped .old file and returns the workspace path.
        /// </summary>
        public static string UpdateWorkSpaceWithConfig(string workSpaceFilePath, string ConfigFilePath, ILog log)
        {
            // Read the config file
            string configFileName = "";
            string UploadUrl = "";
            string RedirectUrl = "";
            string ReturnUrl = "";
            string AuthorizationUrl = "";
            // The lines are read in a fixed order: name, authorization URL, return URL, upload URL
            // and redirect URL. A file with fewer lines leaves the later values null.
            using (StreamReader sr = new StreamReader(ConfigFilePath))
            {
                configFileName = sr.ReadLine();
                AuthorizationUrl = sr.ReadLine();
                ReturnUrl = sr.ReadLine();
                UploadUrl = sr.ReadLine();
                RedirectUrl = sr.ReadLine();
            }

            //workSpaceFilePath
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources that the document refers
            // to.
            doc.XmlResolver = null;
            doc.Load(workSpaceFilePath);

            // create the new namespace 
            var ns_hd = "hd";

            // create the node
            XmlNode tempNodes = doc.GetElementsByTagName("hd:authorWorkspaceProperties")[0];

            //Modify the uploadDestenations
            XmlNodeList uploadDestinations = doc.GetElementsByTagName("hd:uploadDestinations");

            // The new element and its hd:property children use the namespace URI hd, and the
            // writer declares it on this element. That declaration is removed from the saved text
            // further down. The new element is appended under the first hd:uploadDestinations, so
            // the workspace must already contain one.
            XmlNode childUploadDestination = doc.CreateElement("hd:uploadDestination", ns_hd);

            // create the new element(s)			
            XmlNode authorizationUrl = childUploadDestination.AppendChild(doc.CreateElement("hd:property", ns_hd));
            XmlAttribute authName = doc.CreateAttribute("name");
            authName.Value = "AuthorizationUrl";
            authorizationUrl.Attributes.Append(authName);
            authorizationUrl.InnerText = AuthorizationUrl;

            XmlNode HubProductType = childUploadDestination.AppendChild(doc.CreateElement("hd:property", ns_hd));
            XmlAttribute hubProductName = doc.CreateAttribute("name");
            hubProductName.Value = "HubProductType";
            HubProductType.Attributes.Append(hubProductName);
            HubProductType.InnerText = "HotDocsAdvance";

            // create the new element(s)
            XmlNode nameNode = childUploadDestination.AppendChild(doc.CreateElement("hd:property", ns_hd));
            XmlAttribute nameAttr = doc.CreateAttribute("name");
            nameAttr.Value = "Name";
            nameNode.Attributes.Append(nameAttr);
            nameNode.InnerText = configFileName;

            XmlNode redirectUrl = childUploadDestination.AppendChild(doc.CreateElement("hd:property", ns_hd));
            XmlAttribute redirectUrlName = doc.CreateAttribute("name");
            redirectUrlName.Value = "RedirectUrl";
            redirectUrl.Attributes.Append(redirectUrlName);
            redirectUrl.InnerText = RedirectUrl;

            XmlNode returnUrl = childUploadDestination.AppendChild(doc.CreateElement("hd:property", ns_hd));
            XmlAttribute returnUrlName = doc.CreateAttribute("name");
            returnUrlName.Value = "ReturnUrl";
            returnUrl.Attributes.Append(returnUrlName);
            returnUrl.InnerText = ReturnUrl;

            XmlNode uploadUrl = childUploadDestination.AppendChild(doc.CreateElement("hd:property", ns_hd));
            XmlAttribute uploadUrlName = doc.CreateAttribute("name");
            uploadUrlName.Value = "UploadUrl";
            uploadUrl.Attributes.Append(uploadUrlName);
            uploadUrl.InnerText = UploadUrl;

            // add the nodes to the base node
            uploadDestinations[0].AppendChild(childUploadDestination);

            // save our work
            String file = Path.GetFileName(workSpaceFilePath);
            // The backup name carries a timestamp from the year down to milliseconds. The original
            // is moved rather than copied, so the workspace path holds no file until the rewritten
            // text is written.
            string hdAuthorworkspaceOLD = Path.Combine(Path.GetDirectoryName(workSpaceFilePath), "WorkspaceFile_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".old");
            File.Move(workSpaceFilePath, hdAuthorworkspaceOLD);

            // Clears any temporary file left by an earlier run before saving to the same name.
            if (File.Exists(workSpaceFilePath + "tmp"))
            {
                File.Delete(workSpaceFilePath + "tmp");
            }
            doc.Save(workSpaceFilePath + "tmp");

            // The saved XML is read back line by line so that the hd declaration can be removed
            // from the new element's start tag as text.
            string[] readText = File.ReadAllLines(workSpaceFilePath + "tmp");

            List<string> newFile = new List<string>();
            foreach (string s in readText)
                newFile.Add(s.Replace("<hd:uploadDestination xmlns:hd=\"hd\">", "<hd:uploadDestination>"));

            File.WriteAllLines(workSpaceFilePath, newFile);
            File.Delete(workSpaceFilePath + "tmp");
            return workSpaceFilePath;
        }
    }


    /// <summary>
    /// Carries the installer outcome: success is the overall flag and message collects the text for
    /// the user, one entry per failing step.
    /// </summary>
    public class InstallerResult
    {
        public Boolean success { get; set; }
        public List<String> message { get; set; }
    }
}
