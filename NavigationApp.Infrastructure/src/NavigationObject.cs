/*
 * Carries a view name or path and a target region name for a navigation request.
 */
namespace NavigationApp.Infrastructure
{
    public class NavigationObject
    {
        public string View { get; set; }

        public string RegionName { get; set; }

        public NavigationObject()
        {
        }
    }
}
