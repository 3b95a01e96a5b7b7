/*
 * Property bag for a greeting string and four identifier strings: two session ids, a work item id
 * and a package version id.
 */
namespace NavigationApp.Infrastructure.Interfaces
{
    public class JSPassedBrowserVars
    {
        public string greeting { get; set; }

        public string coreAssemblySessionId { get; set; }

        public string newAssemblySessionId { get; set; }

        public string newWorkItemId { get; set; }

        public string newLiveTemplatePackageVersionId { get; set; }


    }
}
