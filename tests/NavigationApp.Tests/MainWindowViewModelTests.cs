/*
 * Checks that NavigateCommand, once MainWindowViewModel has hooked it up, shows a view only when
 * both the view name and the region name are given.
 */
using NavigationApp.Infrastructure;
using NavigationApp.Main.ViewModels;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace NavigationApp.Tests
{
    public class AccountsView { }

    public class MainWindowViewModelTests
    {
        [Fact]
        public void NavigateCommand_ShowsTheViewInItsRegion_AndNeedsBoth()
        {
            // Resolves the view name to a new AccountsView and any other name to null.
            RegionManager.ViewFactory = name => name == nameof(AccountsView) ? new AccountsView() : null;
            var regions = new RegionManager();
            var vm = new MainWindowViewModel(regions, new EventAggregator());

            Commands.NavigateCommand.Execute(new NavigationObject { View = nameof(AccountsView) });
            // Without a region name nothing is shown, and no content region is created.
            Assert.False(regions.Regions.ContainsRegionWithName(RegionNames.ContentRegion));

            Commands.NavigateCommand.Execute(new NavigationObject { View = nameof(AccountsView), RegionName = RegionNames.ContentRegion });
            Assert.IsType<AccountsView>(regions.Regions[RegionNames.ContentRegion].ActiveView);
            Assert.Null(vm.SelectedModule);
        }
    }
}
