/*
 * Lets a view class declare other views it depends on and the region each should go into;
 * AllowMultiple lets one class carry several. DependentViewInfo pairs a created view object with
 * its target region.
 */
using System;

namespace NavigationApp.Infrastructure
{
    // Declares a dependency of a view on another view.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DependentViewAttribute : System.Attribute
    {
        public Type Type { get; private set; }

        public string TargetRegionName { get; private set; }

        public DependentViewAttribute(System.Type viewType, string targetRegionName)
        {
            Type = viewType;
            TargetRegionName = targetRegionName;
        }
    }

    internal class DependentViewInfo
    {
        public object View { get; set; }

        public string TargetRegionName { get; set; }
    }
}
