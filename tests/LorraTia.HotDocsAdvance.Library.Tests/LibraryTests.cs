/*
 * Drives the template-package library's static services against the TestServer fixture. Each test
 * takes fresh Settings from srv.NewSettings(), which can be given a wrong password, and passes new
 * repository objects into each service call. Packages are built as zip files under the settings'
 * base folder by TestServer.MakePackage, uploaded under a new Guid and read back. The package read
 * back carries the live version id that the content, variable and work item calls need. Settings
 * also carry the token, which sign-in writes and later calls reuse or renew.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LorraTia.HotDocsAdvance.Library.Util;
using Xunit;

namespace LorraTia.HotDocsAdvance.Library.Tests
{
    /// <summary>
    /// xUnit builds one TestServer for all tests in this class and passes it to each instance's
    /// constructor.
    /// </summary>
    public class LibraryTests : IClassFixture<TestServer>
    {
        readonly TestServer srv;
        public LibraryTests(TestServer srv) { this.srv = srv; }

        /// <summary>
        /// Uploads a package built from the title and variable names under a new id and returns it
        /// as read back, so callers get the liveTemplatePackageVersionId set by the upload.
        /// </summary>
        async Task<TemplatePackage> Upload(Settings s, string title, params string[] vars)
        {
            var id = Guid.NewGuid();
            await TemplatePackageService.AddAsync(id, TestServer.MakePackage(s.Dir_Base, title, vars), title, new TemplatePackageRepo(), s);
            return await TemplatePackageService.GetAsync(id, new TemplatePackageRepo(), s);
        }

        /// <summary>A "Memo" package that also holds Images/logo.txt.</summary>
        static string PackageWithSubfolder(Settings s)
        {
            var zip = TestServer.MakePackage(s.Dir_Base, "Memo", "Client Name");
            // Reopens the zip in Update mode to add Images/logo.txt beside the files MakePackage
            // wrote; disposing the writer and then the archive writes the entry before the path is
            // returned.
            using (var za = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Update))
            using (var w = new StreamWriter(za.CreateEntry("Images/logo.txt").Open())) w.Write("logo");
            return zip;
        }

        [Fact]
        public async Task SignIn_StoresBareToken()
        {
            var s = srv.NewSettings();
            // With no token in the settings, the call signs in and stores the token on s; it must
            // be the bare value without JSON quotes.
            var token = await AuthorizationService.GetTokenIfNotFound(s);
            Assert.False(string.IsNullOrWhiteSpace(token));
            Assert.Equal(token, s.Token);
            Assert.DoesNotContain("\"", token);
        }

        [Fact]
        public async Task SignIn_WrongPassword_Refused()
        {
            // A wrong password surfaces as a HotDocsServiceException carrying A01 as its error
            // reference.
            var ex = await Assert.ThrowsAsync<HotDocsServiceException>(() => AuthorizationService.GetTokenIfNotFound(srv.NewSettings("wrong")));
            Assert.Equal("A01", ex.ErrorNumberReferenceProperty);
        }

        [Fact]
        public async Task ExpiredToken_IsRenewedOnce()
        {
            var s = srv.NewSettings();
            // A token the server rejects makes the service get a new one and retry, so the list
            // still comes back and s.Token is replaced.
            s.Token = "expired";
            var list = await WorkgroupService.GetAllAsync(new WorkgroupRepo(), s, new PagingFilter { filter = "All Templates" });
            Assert.Equal("All Templates", list.Single().Name);
            Assert.NotEqual("expired", s.Token);
        }

        [Fact]
        public async Task UploadAndList_ResolvesLiveVersion()
        {
            var s = srv.NewSettings();
            // A unique title lets the test find its own package among those that other tests
            // upload to the same server.
            var title = "Engagement " + Guid.NewGuid().ToString("N");
            var pkg = await Upload(s, title, "Client Name");
            // A page size of 1000 keeps the new package on the single page fetched; a first upload
            // becomes live version 1.
            var all = await TemplatePackageService.GetAllAsync(new TemplatePackageRepo(), new TemplatePackageVersionRepo(), s, new PagingFilter { Size = 1000 });
            var listed = all.Single(p => p.Id == pkg.Id);
            Assert.Equal(title, listed.name);
            Assert.Equal(1, listed.liveVersionNumber);
            Assert.NotEqual(Guid.Empty, listed.liveTemplatePackageVersionId);
            Assert.Equal(pkg.liveTemplatePackageVersionId, listed.liveTemplatePackageVersionId);
        }

        [Fact]
        public async Task UploadTwice_PackageWithSubfolder()
        {
            var s = srv.NewSettings();
            var zip = PackageWithSubfolder(s);
            // The second upload extracts into the same temp folder, which still holds Images/ from the first.
            for (int i = 0; i < 2; i++)
            {
                // Each pass uses a new id but the same zip, and the read back must find a package
                // with that id.
                var id = Guid.NewGuid();
                await TemplatePackageService.AddAsync(id, zip, "Memo", new TemplatePackageRepo(), s);
                Assert.Equal(id, (await TemplatePackageService.GetAsync(id, new TemplatePackageRepo(), s)).Id);
            }
        }

        [Fact]
        public async Task VersionContentTwice_PackageWithSubfolder()
        {
            var s = srv.NewSettings();
            var zip = PackageWithSubfolder(s);
            var id = Guid.NewGuid();
            await TemplatePackageService.AddAsync(id, zip, "Memo", new TemplatePackageRepo(), s);
            var pkg = await TemplatePackageService.GetAsync(id, new TemplatePackageRepo(), s);
            // As each fill of the template does: the second download unpacks into the folder of the first.
            for (int i = 0; i < 2; i++)
            {
                // Each call downloads the live version's content and returns its folder; the
                // nested file must be readable after the second unpacking too.
                var dir = await TemplatePackageVersionService.GetContentFilesAsync(pkg.liveTemplatePackageVersionId, new TemplatePackageVersionRepo(), s);
                Assert.Equal("logo", File.ReadAllText(Path.Combine(dir, "Images", "logo.txt")));
            }
        }

        [Fact]
        public async Task VersionContentAndVariables()
        {
            var s = srv.NewSettings();
            var pkg = await Upload(s, "Fax", "Client Name", "Fax Number");
            var dir = await TemplatePackageVersionService.GetContentFilesAsync(pkg.liveTemplatePackageVersionId, new TemplatePackageVersionRepo(), s);
            Assert.True(File.Exists(Path.Combine(dir, "Letter.docx")));
            // The manifest names Letter.docx as the main file.
            Assert.Equal("Letter.docx", TemplatePackageVersionService.GetMainFileFromManifest(dir, Settings.manifestFileName));
            var fromManifest = TemplatePackageVersionService.GetTemplateVariables(dir, s).Select(v => v.Name);
            // Variables read from the manifest keep the order they were given to MakePackage.
            Assert.Equal(new[] { "Client Name", "Fax Number" }, fromManifest);
            var fromApi = await TemplatePackageVersionService.GetTemplateVariablesAsync(pkg.liveTemplatePackageVersionId, new TemplatePackageVersionRepo(), s);
            // The API reports both variables, each as textVarType.
            Assert.All(fromApi, v => Assert.Equal("textVarType", v.Type));
            Assert.Equal(2, fromApi.Count);
        }

        [Fact]
        public async Task WorkItem_AssembleAndDownload()
        {
            var s = srv.NewSettings();
            var pkg = await Upload(s, "Letter", "Client Name", "Matter");
            var vars = (await TemplatePackageVersionService.GetTemplateVariablesAsync(pkg.liveTemplatePackageVersionId, new TemplatePackageVersionRepo(), s)).ToList();
            var answers = new WorkItemVariableAnswerSet();
            answers.AnswerSet.Add(new VariableAndAnswer { Name = "Client Name", Value = "Ada Lovelace" });
            answers.AnswerSet.Add(new VariableAndAnswer { Name = "Matter", Value = "Smith v. Jones" });
            // Pairs each answer with the variable of the same name from the API list to build the
            // answer XML the work item is created with.
            var xml = TemplatePackageVersionService.CreateAnswerFileFromAPI(answers, vars);

            // The work item is placed in the workgroup found by the All Templates filter.
            var wg = (await WorkgroupService.GetAllAsync(new WorkgroupRepo(), s, new PagingFilter { filter = "All Templates" })).Single();
            var workItemId = Guid.NewGuid();
            await WorkItemService.AddAsync(workItemId, new WorkItemCreate { Name = "wi", TemplatePackageId = pkg.Id, WorkGroupId = wg.Id, AnswerXml = xml }, new WorkItemRepo(), s);
            // Assembly is begun, which must give an interview script URL, and then completed; the
            // document can only be fetched after that.
            var session = await WorkItemService.BeginWorkItemAssembly(Guid.NewGuid(), workItemId, new AssemblyServiceRepo(), s);
            Assert.False(string.IsNullOrEmpty(session.InterviewJsUrl));
            Assert.True(await WorkItemService.CompleteActiveWorkItemAssembly(workItemId, new AssemblyServiceRepo(), s));

            var files = await WorkItemService.GetDocument(Guid.Empty, workItemId, "", Path.Combine(s.Dir_Base, "out"), new AssemblyServiceRepo(), s);
            // The assembled letter must contain both answers merged into its text.
            var text = TestServer.DocumentText(files.Single());
            Assert.Contains("Dear Ada Lovelace. Dear Smith v. Jones.", text);
        }

        [Fact]
        public void AnswerFile_EmptyAndBadValuesBecomeNil()
        {
            var answers = new WorkItemVariableAnswerSet();
            answers.AnswerSet.Add(new VariableAndAnswer { Name = "Name", Value = "" });
            answers.AnswerSet.Add(new VariableAndAnswer { Name = "When", Value = "not a date" });
            answers.AnswerSet.Add(new VariableAndAnswer { Name = "Count", Value = "7" });
            var xml = TemplatePackageVersionService.CreateAnswerFileFromAPI(answers, new List<WorkItemVariable>
            {
                new WorkItemVariable { Name = "Name", Type = "textVarType" },
                new WorkItemVariable { Name = "When", Type = "dateVarType" },
                new WorkItemVariable { Name = "Count", Type = "numberVarType" },
                new WorkItemVariable { Name = "Unanswered", Type = "textVarType" },
            });
            // Splitting on the nil element and taking one off the piece count gives the number of
            // nil values: the empty text and the unparsable date make 2.
            Assert.Equal(2, xml.Split(new[] { "<value xsi:nil=\"true\"/>" }, StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("name=\"Nil\"", xml);
            Assert.Contains(">7</value>", xml);
            // The number 7 keeps its value, and a variable with no answer is left out of the XML
            // entirely.
            Assert.DoesNotContain("Unanswered", xml);
        }

        [Fact]
        public async Task InstallAuthor_WithoutLicenceKey_Refused()
        {
            var s = srv.NewSettings();
            // Settings from the fixture carry no licence key, so the install stops with success
            // false and a message about the key.
            var result = await InstallerService.InstallHotDocsAuthor(s, new EncAES(), new Log());
            Assert.False(result.success);
            Assert.Contains("License Key Required ", result.message);
            // The same without a log.
            Assert.Contains("License Key Required ", (await InstallerService.InstallHotDocsAuthor(s, new EncAES())).message);
        }

        [Fact]
        public async Task AuthorConfig_DownloadedIntoTemplatesFolder()
        {
            var s = srv.NewSettings();
            var path = await InstallerService.DownloadHDAdvanceConfigFile(s);
            // The config file is saved into Dir_AnswerTemplates and has five lines.
            Assert.Equal(s.Dir_AnswerTemplates, Path.GetDirectoryName(path));
            Assert.Equal(5, File.ReadAllLines(path).Length);
        }
    }
}
