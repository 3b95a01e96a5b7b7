/*
 * Runs the author tool installation through the library's InstallerService, passing a fresh EncAES
 * instance as the encryption service along with the settings, license key and log.
 */
using LorraTia.HotDocsAdvance.Library;
using LorraTia.HotDocsAdvance.Library.Util;
using System;
using System.Threading.Tasks;

namespace ModuleA.HotDocs
{
    public class ManageInstaller
    {
        public async Task<InstallerResult> RunHDAuthorInstallation(Settings settings, string licenseKey, ILog log) {
            var encryptionService = new EncAES();
            return await InstallerService.InstallHotDocsAuthor(settings, encryptionService, log, licenseKey);
        }
    }


}
