/*
 * Checks two helpers. One is the region behavior that adds a view's dependent view into another
 * region and removes it again. The other is an in-place sort of an ObservableCollection.
 */
using System.Collections.ObjectModel;
using System.Linq;
using NavigationApp.Infrastructure.Utilities;
using Prism.Regions;
using Xunit;

namespace NavigationApp.Infrastructure.Tests
{
    public class Toolbar : ISupportDataContext { public object DataContext { get; set; } }

    /// <summary>
    /// When a Page is added to a region, the behavior puts a Toolbar into TabRegion with the Page's
    /// DataContext.
    /// </summary>
    [DependentView(typeof(Toolbar), RegionNames.TabRegion)]
    public class Page : ISupportDataContext { public object DataContext { get; set; } }

    public class InfrastructureTests
    {
        [Fact]
        public void DependentView_FollowsItsViewInAndOutWithSharedDataContext()
        {
            // AddIfMissing keeps the behavior from being registered twice if this runs again in
            // the same process. The registration happens before the regions are made.
            RegionManager.DefaultBehaviors.AddIfMissing("DependentViewRegionBehavior", typeof(DependentViewRegionBehavior));
            var manager = new RegionManager();
            manager.Regions.Add(new Region { Name = RegionNames.TabRegion });
            manager.Regions.Add(new Region { Name = RegionNames.ContentRegion });

            var page = new Page { DataContext = "the page's view model" };
            manager.Regions[RegionNames.ContentRegion].Add(page);
            var toolbar = Assert.IsType<Toolbar>(manager.Regions[RegionNames.TabRegion].Views.Single());
            Assert.Equal("the page's view model", toolbar.DataContext);

            manager.Regions[RegionNames.ContentRegion].Remove(page);
            Assert.Empty(manager.Regions[RegionNames.TabRegion].Views);
        }

        [Fact]
        public void SortIComparable_SortsACollectionWithEqualItems()
        {
            // The two equal 1s check that the sort neither loses nor repeats items when the
            // comparer returns 0.
            var numbers = new ObservableCollection<int> { 3, 1, 1, 2 };
            numbers.SortIComparable((a, b) => a.CompareTo(b));
            Assert.Equal(new[] { 1, 1, 2, 3 }, numbers);
        }
    }
}
