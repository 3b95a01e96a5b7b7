/*
 * Sets up logging, the window title and the HotDocs settings at start-up from what AL passes
 * through IStdComm. Init replaces the caller's Settings through its ref parameter. When
 * communication is not initialized it uses defaults from app configuration; otherwise it uses
 * provisioning data. It then fills the directories from GetALSettings, keeping existing values
 * wherever a folder comes back empty. Missing provisioning stops it early with the caller's
 * settings untouched.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using LorraTia.HotDocsAdvance.Library;
using LorraTia.PM.StdComm;
using Newtonsoft.Json;
using Log = ModuleA.Utilities.Log;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace ModuleA.ZalsaLix
{
    public static class InitializeAL
    {
        internal static void Init(ref Settings settings, ref string _title, Log log, IStdComm stdComm)
        {
            // Without communication no folders or provisioning can be read. The method therefore
            // shows the error, builds settings from the HotDocsTenancyUrl app setting or fixed
            // fallback values, and returns.
            if (!stdComm.Initialized)
            {
                MessageBox.Show("Error: Communication with AL was not initialized.");
                log.Write("Error: Communication with AL was not initialized.");
                settings = new Settings(System.Configuration.ConfigurationManager.AppSettings["HotDocsTenancyUrl"] ?? "https://docs-test.example", "https://provisioning-service.example", "CLIENT_NAME_PLACEHOLDER", "PRINCIPAL_NAME_PLACEHOLDER", "PRINCIPAL_PASSWORD_PLACEHOLDER");
                return;
            }
            // The log folder is used only when AL supplies one, and this lookup also creates that
            // folder.
            if (( !string.IsNullOrWhiteSpace(GetALSettings.GetALLogDirectory(stdComm))))
            {
                Utilities.Log.Initialize(Path.Combine(GetALSettings.GetALLogDirectory(stdComm)));
            }
            log.Write("Log Started.");
            log.Write("HDIntApp Version " + Assembly.GetEntryAssembly().GetName().Version.ToString());
            log.Write(Assembly.GetExecutingAssembly().GetName().ToString());

            HDIntMatter initialMatter = stdComm.InitialMatter;
            // The title gains the matter and case number only when a matter name was sent; for
            // example, matter ABC and case 12 append "  -  ABC #: 12" to the title.
            if ((initialMatter != null) && (!string.IsNullOrEmpty(initialMatter.matter)))
            {
                log.Write("Initial Matter " + JsonConvert.SerializeObject(initialMatter));
                var caseDescriptor = initialMatter.matter.Trim() + " #: " + initialMatter.casenum.Trim();
                Application.Current.MainWindow.Title = _title + "  -  " + caseDescriptor;
            }

            HDProvisioning provisioningInfo = stdComm.HDProvisionInfo;
            if ((provisioningInfo != null) && (!string.IsNullOrEmpty(provisioningInfo.ClientUniqueName)))
            {
                // The provisioning service URL is passed as null here, unlike in the uninitialized
                // branch.
                settings = new Settings(
                    provisioningInfo.ClientLandingPage,
                    null,
                    provisioningInfo.ClientUniqueName,
                    provisioningInfo.ServicePrincipalName,
                    provisioningInfo.ServicePrincipalPassword);
            }
            else
            {
                MessageBox.Show("Error: AL did not send provisioning info.");
                log.Write("Error: AL did not send provisioning info.");
                // Returning here skips all directory setup, so settings keeps whatever the caller
                // passed in.
                return;
            }


            // all of the directories would be set with api call from AL
            // with local defaults set here if the directory is empty
            settings.Dir_AnswerTemplates = (string.IsNullOrWhiteSpace(GetALSettings.GetHDWorkspaceDirectory(stdComm))
                ? settings.Dir_Base
                : GetALSettings.GetHDWorkspaceDirectory(stdComm));
            // Dir_AnswerTemplates and Dir_TempFiles fall back to Dir_Base as it was before the
            // last assignment below reassigns it, so the order of these assignments matters.
            settings.Dir_TempFiles = (string.IsNullOrWhiteSpace(GetALSettings.GetALTemporaryDirectory(stdComm))
                ? settings.Dir_Base
                : GetALSettings.GetALTemporaryDirectory(stdComm));

            // When no template folder is configured, the next two fields fall back to their own
            // current values rather than Dir_Base; otherwise both take the same template folder.
            settings.InstallHD_Dir = (string.IsNullOrWhiteSpace(GetALSettings.GetALTemplateDirectory(stdComm))
                ? settings.InstallHD_Dir
                : GetALSettings.GetALTemplateDirectory(stdComm));
            settings.InstallHD_VariableDictionary = (string.IsNullOrWhiteSpace(GetALSettings.GetALTemplateDirectory(stdComm))
                ? settings.InstallHD_VariableDictionary
                : GetALSettings.GetALTemplateDirectory(stdComm));
            // When AL supplies it, Dir_Base becomes the HotDocsConfig folder under the installer
            // folder, which the lookup creates.
            settings.Dir_Base = (string.IsNullOrWhiteSpace(GetALSettings.GetHDWorkingFileDirectory(stdComm)) ? settings.Dir_Base : GetALSettings.GetHDWorkingFileDirectory(stdComm));

            // The resulting folders are logged, so a run's configuration can be checked from the
            // log.
            log.Write("Base Work: " + settings.Dir_Base);
            log.Write("Template: " + settings.Dir_AnswerTemplates);
            log.Write("Temporary: " + settings.Dir_TempFiles);
            log.Write("InstallHD_Dir: " + settings.InstallHD_Dir);
            log.Write("InstallHD_VariableDictionary: " + settings.InstallHD_VariableDictionary);
        }
    }
}
