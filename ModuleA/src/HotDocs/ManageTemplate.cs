/*
 * Refreshes a selected template package from the server. GetLatestTemplateVersion fetches the
 * package by Id and copies its live version number, live version id, description and name onto the
 * same object.
 */
using LorraTia.HotDocsAdvance.Library;
using ModuleA.Models;
using ModuleA.Utilities;
using Log = ModuleA.Utilities.Log;
using System;
using System.Threading.Tasks;

namespace ModuleA.HotDocs
{
    public static class ManageTemplate
    {
        public static async Task<ITemplatePackageModel> GetLatestTemplateVersion(ITemplatePackageModel SelectedTemplate, Settings settings, Log log)
        {
            // The passed model is changed in place and also returned, so callers that hold it see
            // the update either way.
            var latesttemplateResponse = await TemplatePackageService.GetAsync(SelectedTemplate.Id, new TemplatePackageRepo(), settings, log);
            SelectedTemplate.LiveVersionNumber = latesttemplateResponse.liveVersionNumber;
            SelectedTemplate.liveTemplatePackageVersionId = latesttemplateResponse.liveTemplatePackageVersionId;
            SelectedTemplate.Description = latesttemplateResponse.description;
            SelectedTemplate.Name = latesttemplateResponse.name;
            return SelectedTemplate;
        }
    }
}
