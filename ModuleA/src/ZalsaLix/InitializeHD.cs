/*
 * Loads a set of bundled default templates once, guarded by a stored flag. Init reads the flag
 * through InstallerUtil with an EncAES instance, and unless the flag is found with the value "1"
 * it calls UploadDefaultTemplates. UploadDefaultTemplates writes each embedded zip resource into
 * the temp-files directory and registers it with TemplatePackageService.AddAsync, in a fixed
 * order. Init then stores "1" on success or "0" on failure, so a failed run is attempted again on
 * the next Init. Upload errors inside the try are caught and reported only through the log and the
 * return value.
 */
using LorraTia.HotDocsAdvance.Library;
using LorraTia.HotDocsAdvance.Library.Util;
using ModuleA.Utilities;
using Log = ModuleA.Utilities.Log;
using System;
using System.IO;
using System.Threading.Tasks;
using Guid = System.Guid;

namespace ModuleA.ZalsaLix
{
    public static class InitializeHD
    {
        internal static async Task Init(Settings settings, Log log)
        {
            log.Write("Intialize HotDocs Started.");
            string defTemplateLoad = null;
            string tag = "HDDefaultTemplateLoaded";
            var enc = new EncAES();
            // defTemplateLoad is filled by reference with the stored value when the flag is found;
            // otherwise it stays null, and the check below treats that as not loaded.
            bool found = InstallerUtil.CheckLicensekey(settings, enc, tag, ref defTemplateLoad, log);
            log.Write(string.Format("Checked if {0} key is found. Result: {1}, Value {2}", tag, found, defTemplateLoad));

            // Skips only when the flag is found and equals exactly "1". For example, a missing
            // flag or a stored "0" both lead to another upload attempt.
            if (!(found && defTemplateLoad == "1"))
            {
                if (await UploadDefaultTemplates(settings, log))
                {
                    string mess = null;
                    // The write result only changes the log text and the out message is ignored;
                    // if the write fails, the flag stays unset and the upload repeats on the next
                    // Init.
                    if (InstallerUtil.WriteLicencekey(settings, enc, tag, "1", log, out mess))
                    {
                        log.Write(string.Format("After upload template success, attempted to write {0} Key. Result: {1}, Value 1", tag, true));
                    }
                    else
                    {
                        log.Write(string.Format("After upload template success, attempted to write {0} Key. Result: {1}, Value 1", tag, false));
                    }
                }
                else
                {
                    string mess = null;
                    // Storing "0" keeps the condition above true, so the next Init retries the
                    // whole upload.
                    if (InstallerUtil.WriteLicencekey(settings, enc, tag, "0", log, out mess))
                    {
                        log.Write(string.Format("After upload template failure, attempted to write {0} Key. Result: {1}, Value 0", tag, true));
                    }
                    else
                    {
                        log.Write(string.Format("After upload template failure, attempted to write {0} Key. Result: {1}, Value 0", tag, false));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only if all six AddAsync calls complete without throwing. The result string
        /// from each call is logged but not inspected, so a result that does not throw still counts
        /// as success.
        /// </summary>
        internal static async Task<bool> UploadDefaultTemplates(Settings settings, Log log)
        {
            log.Write("Installing Default Template(s)");
            // This call sits before the try, so an error here goes to the caller instead of
            // returning false. CreateDirectory has no effect if the directory already exists.
            System.IO.Directory.CreateDirectory(settings.Dir_TempFiles);
            // Set before each template's steps so the catch can name the one in progress;
            // templates added before it stay added.
            string templateName = "Unknown";
            try
            {
                string localFilename = "Def_ClientInitialAppointmentLetter.zip";
                templateName = "Client Initial Appointment Letter";
                Guid localGuid = new Guid("329fa4b2-2f53-4077-854c-f88008030f19");
                string path = System.IO.Path.Combine(settings.Dir_TempFiles, localFilename);
                // The embedded zip is written to disk first because AddAsync takes a file path; an
                // existing file of the same name is overwritten.
                System.IO.File.WriteAllBytes(path, Properties.Resources.Def_ClientInitialAppointmentLetter);
                // Each call is awaited in turn, so templates are added in this order and an
                // exception skips all the ones after it.
                string result = await TemplatePackageService.AddAsync(localGuid, path, templateName, new TemplatePackageRepo(), settings, log);
                log.Write("Loaded Default Template. " + result + " " + localFilename);

                localFilename = "Def_Client Engagement Letter.zip";
                templateName = "Client Engagement Letter";
                localGuid = new Guid("6d7cf3e9-f9e6-4b14-a804-d6e38db45d54");
                path = System.IO.Path.Combine(settings.Dir_TempFiles, localFilename);
                File.WriteAllBytes(path, Properties.Resources.Def_Client_Engagement_Letter);
                result = await TemplatePackageService.AddAsync(localGuid, path, templateName, new TemplatePackageRepo(), settings, log);
                log.Write("Loaded Default Template. " + result + " " + localFilename);

                localFilename = "Def_Client Information Request.zip";
                templateName = "Client Information Request";
                localGuid = new Guid("648ea113-f9b0-4e42-8554-353ca6220eb9");
                path = System.IO.Path.Combine(settings.Dir_TempFiles, localFilename);
                System.IO.File.WriteAllBytes(path, Properties.Resources.Def_Client_Information_Request);
                result = await TemplatePackageService.AddAsync(localGuid, path, templateName, new TemplatePackageRepo(), settings, log);
                log.Write("Loaded Default Template. " + result + " " + localFilename);

                localFilename = "Def_FAXCoverSheet.zip";
                templateName = "FAX Cover Sheet";
                localGuid = new Guid("10943905-bb10-4490-938a-cd628b2f9382");
                path = System.IO.Path.Combine(settings.Dir_TempFiles, localFilename);
                File.WriteAllBytes(path, Properties.Resources.Def_FAXCoverSheet);
                result = await TemplatePackageService.AddAsync(localGuid, path, templateName, new TemplatePackageRepo(), settings, log);
                log.Write("Loaded Default Template. " + result + " " + localFilename);

                localFilename = "Def_Pleading Paper.zip";
                templateName = "Pleading Paper";
                localGuid = new Guid("576737f6-be2b-4739-9ab1-0ef1613f8d29");
                path = System.IO.Path.Combine(settings.Dir_TempFiles, localFilename);
                File.WriteAllBytes(path, Properties.Resources.Def_Pleading_Paper);
                result = await TemplatePackageService.AddAsync(localGuid, path, templateName, new TemplatePackageRepo(), settings, log);
                log.Write("Loaded Default Template. " + result + " " + localFilename);

                localFilename = "Def_Settlement Letter.zip";
                templateName = "Settlement Letter";
                localGuid = new Guid("0ea45ffc-ba40-4c61-b34a-609712f59477");
                path = System.IO.Path.Combine(settings.Dir_TempFiles, localFilename);
                File.WriteAllBytes(path, Properties.Resources.Def_Settlement_Letter);
                result = await TemplatePackageService.AddAsync(localGuid, path, templateName, new TemplatePackageRepo(), settings, log);
                log.Write("Loaded Default Template. " + result + " " + localFilename);


                log.Write("Template load completed");
                log.Write("Refreshing Favorites to include default template(s)");

                return true;

            }
            catch (Exception)
            {
                // The exception itself is discarded, and only the name of the template in progress
                // reaches the log.
                log.Write("Template load did not complete.  Process failed at " + templateName);
                return false;
            }

        }
    }
}
