/*
 * Runs the module's main paths against the shared fixture. These are initialization with the
 * default-template upload, favorites in the settings store, filling a template from the parent's
 * matter data, the interview page, and reading a template's document properties. Each async test
 * builds its own Settings with NewSettings. Tests that need templates upload the defaults
 * themselves, so they don't depend on test order. Template looks a package up by its name and
 * returns its latest version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;
using LorraTia.HotDocsAdvance.Library;
using LorraTia.HotDocsAdvance.Library.Util;
using ModuleA.HotDocs;
using ModuleA.Models;
using ModuleA.ZalsaLix;
using NavigationApp.Infrastructure.Services;
using Xunit;
using Log = ModuleA.Utilities.Log;

namespace ModuleA.Tests
{
    [Collection("app")]
    public class ModuleATests
    {
        readonly AppFixture app;
        public ModuleATests(AppFixture app) { this.app = app; }

        /// <summary>
        /// Fetches up to 1000 packages in one page, and Single throws if the name is missing or
        /// appears twice. The latest version is then fetched by Id alone.
        /// </summary>
        async Task<ITemplatePackageModel> Template(Settings s, string name)
        {
            var all = await TemplatePackageService.GetAllAsync(new TemplatePackageRepo(), new TemplatePackageVersionRepo(), s, new PagingFilter { Size = 1000 });
            var t = all.Single(p => p.name == name);
            return await ManageTemplate.GetLatestTemplateVersion(new ITemplatePackageModel { Id = t.Id }, s, new Log());
        }

        [Fact]
        public async Task Initialize_ParentLinkAndDefaultTemplatesUploadedOnce()
        {
            Assert.True(app.StdComm.Initialized);
            Assert.Equal("Smith v Jones", app.StdComm.InitialMatter.matter);
            var s = app.NewSettings();
            // The temp folder comes from the parent's configuration, which the fixture put under
            // its root.
            Assert.StartsWith(app.Root, s.Dir_TempFiles);

            // Init uploads the default templates and marks this with the HDDefaultTemplateLoaded
            // flag, which is read back below as 1 through CheckLicensekey.
            await InitializeHD.Init(s, new Log());
            var names = (await TemplatePackageService.GetAllAsync(new TemplatePackageRepo(), new TemplatePackageVersionRepo(), s, new PagingFilter { Size = 1000 }))
                        .Select(p => p.name).ToList();
            Assert.Contains("FAX Cover Sheet", names);
            Assert.Contains("Settlement Letter", names);
            string flag = null;
            Assert.True(InstallerUtil.CheckLicensekey(s, new EncAES(), "HDDefaultTemplateLoaded", ref flag, new Log()));
            Assert.Equal("1", flag);

            // The flag stops a second upload: the live version stays.
            var before = (await Template(s, "FAX Cover Sheet")).LiveVersionNumber;
            await InitializeHD.Init(s, new Log());
            Assert.Equal(before, (await Template(s, "FAX Cover Sheet")).LiveVersionNumber);
        }

        [Fact]
        public void Favorites_AddedAndRemovedInSettingsStore()
        {
            // GetFavorites returns a model with a non-null list even before anything is saved. The
            // same model is edited and saved twice, first with the new id and then without it.
            var fav = new ManageFavorite(new SettingService());
            Assert.NotNull(fav.GetFavorites().TemplatePackages);
            var id = Guid.NewGuid();
            var model = fav.GetFavorites();
            model.TemplatePackages.Add(new TemplateFavoriteModel { TemplatePackageId = id });
            Assert.True(fav.EditFavorites(model));
            Assert.Contains(fav.GetFavorites().TemplatePackages, f => f.TemplatePackageId == id);
            model.TemplatePackages.RemoveAll(f => f.TemplatePackageId == id);
            Assert.True(fav.EditFavorites(model));
            Assert.DoesNotContain(fav.GetFavorites().TemplatePackages, f => f.TemplatePackageId == id);
        }

        [Fact]
        public async Task FillTemplate_ParentAnswersAll_DocumentDownloadedStampedAndOpened()
        {
            var s = app.NewSettings();
            // The upload happens here directly because xUnit sets no order, so this test can't
            // rely on the initialization test having run.
            await InitializeHD.UploadDefaultTemplates(s, new Log());
            var template = await Template(s, "Client Engagement Letter");
            var mwi = new ManageWorkItem();

            // The parent answers every variable of this template, so no interview is needed and
            // hasInterview stays false.
            var run = await mwi.RunSession(template, s, app.StdComm);
            Assert.False(template.hasInterview);
            var docs = await mwi.GetDocList(run.workItemId, s);
            // FormIDSubs puts the document's name in place of FORMID in the matter's DNCFileName.
            // With a document named ClientEngagementLetter before its extension, FORMID_Smith.docx
            // becomes ClientEngagementLetter_Smith.docx in the out folder.
            var target = FileNameRules.FormIDSubs(run.finalDocPathAndFileName, Path.GetFileNameWithoutExtension(docs.First().fileName));
            Assert.Equal(Path.Combine(app.Root, "out", "ClientEngagementLetter_Smith.docx"), target);

            // The last step opens the document through the desktop shell, which only Windows has here.
            var open = await Record.ExceptionAsync(() => mwi.DownloadDocs(run.newAssemblySessionIdDoc, run.workItemId, Path.GetFileName(target), Path.GetDirectoryName(target), s));
            // Any other exception fails the check, and its text becomes the failure message.
            Assert.True(open == null || open is System.ComponentModel.Win32Exception, open?.ToString());
            // The file on disk is checked as written. The matter's fields are filled into the
            // text, and the custom properties carry the target path and the form flag.
            using (var doc = WordprocessingDocument.Open(target, false))
            {
                Assert.Contains("Thank you for engaging J. Law to represent you in Smith v Jones.", doc.MainDocumentPart.Document.InnerText);
                var props = doc.CustomFilePropertiesPart.Properties.Elements<CustomDocumentProperty>().ToDictionary(p => p.Name.Value, p => p.InnerText);
                Assert.Equal(target, props["SaveAsFileName"]);
                Assert.Equal("true", props["IsHotDocsForm"]);
            }
        }

        [Fact]
        public async Task Interview_PageCarriesTheAssemblySession()
        {
            var s = app.NewSettings();
            await InitializeHD.UploadDefaultTemplates(s, new Log());
            var template = await Template(s, "Client Initial Appointment Letter");
            var mwi = new ManageWorkItem();

            // The parent holds no "Appointment Date": the interview asks for it.
            var run = await mwi.RunSession(template, s, app.StdComm);
            // RunSession sets this from the template's variables. It is true here because one
            // answer is missing.
            Assert.True(template.hasInterview);
            var page = await mwi.RunInterview(run, s);
            // The page must carry the interview script URL and the work item id. It must have no
            // leftover @Model or marker text, which would show that a placeholder was not
            // replaced.
            Assert.Contains(run.InterviewJsUrl, page);
            Assert.Contains(run.workItemId.ToString(), page);
            Assert.DoesNotContain("@Model", page);
            Assert.DoesNotContain("#####InterveiwJS", page);
        }

        [Fact]
        public async Task EditTemplate_RevisionOfDownloadedFileRead()
        {
            var s = app.NewSettings();
            await InitializeHD.UploadDefaultTemplates(s, new Log());
            var template = await Template(s, "Pleading Paper");
            // Downloads the live version's content files into a folder, and the main file is then
            // found through its manifest.xml.
            var dir = await TemplatePackageVersionService.GetContentFilesAsync(template.liveTemplatePackageVersionId, new TemplatePackageVersionRepo(), s);
            var main = TemplatePackageVersionService.GetMainFileFromManifest(dir, "manifest.xml");
            // DocPropertyCheck reads the document properties of that main file: the freshly
            // uploaded default shows revision 1 and its title.
            var props = new ManageWorkItem().DocPropertyCheck(main, dir, s, new Log());
            Assert.Equal(1, props.RevisionNumber);
            Assert.Equal("Pleading Paper", props.Title);
        }
    }
}
