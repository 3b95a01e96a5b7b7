/*
 * Reads and uploads template packages. The read methods fetch packages from ITemplatePackageRepo
 * and then load template package versions in one oversized page. They use those versions to fill
 * each package's liveTemplatePackageVersionId by matching the package id and the live version
 * number. The upload path unzips a local package into a scratch folder and reads
 * VariableManifest.json from it. It then sends the manifest and the whole zip to the repository as
 * one length-prefixed byte array. Every method first obtains the general token from
 * AuthorizationService and wraps any failure in a HotDocsServiceException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using LorraTia.HotDocsAdvance.Library;
using System.Linq;

namespace LorraTia.HotDocsAdvance.Library
{
    public static class TemplatePackageService
    {
        // Get All

        public static async Task<ICollection<TemplatePackage>> GetAllAsync(ITemplatePackageRepo TemplatePackageRepo
                                                                            , ITemplatePackageVersionRepo TemplatePackageVersionRepo
                                                                            , Settings settings, PagingFilter pagingFilter, ILog log = null)
        {
            try
            {
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                // The caller's pagingFilter limits only the packages; the versions are loaded
                // separately below.
                ICollection<TemplatePackage> model = await TemplatePackageRepo.GetAllAsync(token, new RepositoryCRUD(), settings, pagingFilter, log);

                // Page 1 with a size of 1,000,000 pulls the versions in a single request, so that
                // a package's live version can be found no matter where it would fall in normal
                // paging. Versions beyond that count would not be matched.
                PagingFilter pv = new PagingFilter();
                pv.Number = 1;
                pv.Size = 1000000;
                // These versions come from the version repository and cover all packages, not only
                // the ones in model, so the filter below has to test templatePackageId as well as
                // the version number.
                ICollection<TemplatePackageVersion> data = await TemplatePackageVersionRepo.GetAllAsync(token, new RepositoryCRUD(), settings, pv, log);
                foreach (TemplatePackage item in model)
                {
                    // Picks the version whose versionNumber equals the package's liveVersionNumber
                    // and whose templatePackageId equals the package Id. Example: package P with
                    // liveVersionNumber 3 takes the Id of version (P, 3). If nothing matches,
                    // FirstOrDefault leaves the default value of the Id type. If several match,
                    // the first in the returned order wins.
                    item.liveTemplatePackageVersionId = data.Where( x => x.versionNumber == item.liveVersionNumber && x.templatePackageId == item.Id
                        ).Select(tpv => tpv.Id).FirstOrDefault();
                }
                return model;
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Service: Get All Error", ex) { ResourceReferenceProperty = "Method: GetAllAsync; Generic Catch Block", ErrorNumberReferenceProperty = "TPS01" }; }
        }
        /// <summary>
        /// Same live-version enrichment as GetAllAsync, except that the package list comes from the
        /// repository's GetAllAsync_v2 call; errors reuse code TPS01.
        /// </summary>
        public static async Task<ICollection<TemplatePackage>> GetAllAsync_v2(ITemplatePackageRepo TemplatePackageRepo
                                                                    , ITemplatePackageVersionRepo TemplatePackageVersionRepo
                                                                    , Settings settings, PagingFilter pagingFilter, ILog log = null)
        {
            try
            {
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                ICollection<TemplatePackage> model = await TemplatePackageRepo.GetAllAsync_v2(token, new RepositoryCRUD(), settings, pagingFilter, log);

                PagingFilter pv = new PagingFilter();
                pv.Number = 1;
                pv.Size = 1000000;
                ICollection<TemplatePackageVersion> data = await TemplatePackageVersionRepo.GetAllAsync(token, new RepositoryCRUD(), settings, pv, log);
                foreach (TemplatePackage item in model)
                {
                    item.liveTemplatePackageVersionId = data.Where(x => x.versionNumber == item.liveVersionNumber && x.templatePackageId == item.Id
                        ).Select(tpv => tpv.Id).FirstOrDefault();
                }
                return model;
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Service: Get All Error", ex) { ResourceReferenceProperty = "Method: GetAllAsync; Generic Catch Block", ErrorNumberReferenceProperty = "TPS01" }; }
        }
        // Get One

        public static async Task<TemplatePackage> GetAsync(Guid id, ITemplatePackageRepo TemplatePackageRepo, Settings settings, ILog log = null)
        {
            try
            {
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                TemplatePackage model = await TemplatePackageRepo.GetAsync(id, token, new RepositoryCRUD(), settings, log);

                PagingFilter pv = new PagingFilter();
                pv.Number = 1;
                pv.Size = 1000000;
                // Here the versions are requested for this one package through the package
                // repository, and the version number test below selects the live one. A null model
                // from GetAsync would throw on model.Id and surface as TPS02.
                ICollection<TemplatePackageVersion> data = await TemplatePackageRepo.GetAllVersionsAsync(model.Id, token, new RepositoryCRUD(), settings, pv, log);

                model.liveTemplatePackageVersionId = data.Where(x => x.versionNumber == model.liveVersionNumber && x.templatePackageId == model.Id
                        ).Select(tpv => tpv.Id).FirstOrDefault();
                return model;
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Service: Get One Error", ex) { ResourceReferenceProperty = "Method: GetAsync; Generic Catch Block", ErrorNumberReferenceProperty = "TPS02" }; }
        }

        // Get Version ... in order to get each version of this template

        public static async Task<ICollection<TemplatePackageVersion>> GetAllVersionsAsync(Guid id, ITemplatePackageRepo TemplatePackageRepo
                                                                            , Settings settings, Paging paging = null, ILog log = null)
        {
            try
            {
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                return await TemplatePackageRepo.GetAllVersionsAsync(id, token, new RepositoryCRUD(), settings, paging, log);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Template Package Service: Error retrieving all versions", ex) { ResourceReferenceProperty = "Method: GetAllVersionsAsync; Generic Catch Block", ErrorNumberReferenceProperty = "TPS03" }; }
        }

        // Insert

        public static async Task<string> AddAsync(Guid id, string componentFilePath, string templateComment, ITemplatePackageRepo templatePackageRepo, Settings settings, ILog log = null)
        {
            try
            {
                // An empty Guid means the caller supplied no id, so a new one is generated and
                // sent with the upload.
                if (id == Guid.Empty)
                {
                    id = System.Guid.NewGuid();
                }
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);

                //Extract
                string extractDir = Path.Combine(settings.Dir_TempFiles, "DefaultTemplates");
                // CreateDirectory does nothing when the folder already exists, so the clearing
                // below always runs against an existing directory.
                Directory.CreateDirectory(extractDir);
                //Get all the Files & Directories
                DirectoryInfo di = new DirectoryInfo(extractDir);
                // Files left from an earlier upload are cleared, because ExtractToDirectory throws
                // IOException when a target file already exists. Top-level files and subfolders
                // are both removed.
                foreach (FileInfo fi in di.EnumerateFiles())
                {
                    fi.Delete();
                }
                foreach (DirectoryInfo sub in di.EnumerateDirectories())
                {
                    sub.Delete(true);
                }

                // The zip is extracted only so that VariableManifest.json can be read; the bytes
                // uploaded later are the original zip file, not the extracted contents.
                System.IO.Compression.ZipFile.ExtractToDirectory(componentFilePath, extractDir);

                // Get the manifest into a byte array...

                string fileVariableManifest = Path.Combine(extractDir, "VariableManifest.json");
                if (!File.Exists(fileVariableManifest))
                {
                    // A package with no VariableManifest.json at its root is refused before
                    // anything is sent, and the catch below wraps this exception.
                    throw new FileNotFoundException(fileVariableManifest);
                }
                string fileContent = File.ReadAllText(fileVariableManifest);
                // ReadAllText decodes the file and drops a byte order mark if one is present.
                // GetBytes then re-encodes the text as UTF-8 without one, so the length written
                // below counts the re-encoded bytes.
                var manifestBytes = Encoding.UTF8.GetBytes(fileContent);

                byte[] fileBytes = File.ReadAllBytes(componentFilePath);

                byte[] file;
                using (var stream = new MemoryStream())
                {
                    // Payload layout: a 4-byte manifest length, the manifest bytes, a 4-byte zip
                    // length, then the zip bytes. BitConverter.GetBytes(int) gives 4 bytes in the
                    // machine's byte order, which is little-endian on common hardware. Example: a
                    // 10-byte manifest and a 300-byte zip give 4 + 10 + 4 + 300 = 318 bytes,
                    // starting 0A 00 00 00.
                    stream.Write(BitConverter.GetBytes(manifestBytes.Length), 0, 4);
                    stream.Write(manifestBytes, 0, manifestBytes.Length);
                    stream.Write(BitConverter.GetBytes(fileBytes.Length), 0, 4);
                    stream.Write(fileBytes, 0, fileBytes.Length);
                    file = stream.ToArray();

                }

                // Returns the string the repository produces for the upload; the id sent is either
                // the caller's or the one generated above.
                return await templatePackageRepo.AddAsync(id, file, templateComment, token, new RepositoryCRUD(), settings, log);

            }
            catch (Exception ex)
            { throw new HotDocsServiceException("User Service: Insert Error", ex) { ResourceReferenceProperty = "Method: AddAsync; Generic Catch Block", ErrorNumberReferenceProperty = "US03" }; }
        }



    }
}
