/*
 * Fetches timekeepers through ManageTimeKeepers, all of them, by name or by initials. Each result
 * is wrapped in its own TimeKeeperViewModel, keeping the order of the underlying list. An empty
 * result gives an empty list.
 */
using System.Collections.Generic;
using LorraTia.Domain.TimeKeeper.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeKeeper.Service
{
	public class ManageTimeKeeperViewModels : IManageTimeKeeperViewModels
	{
		private IManageTimeKeepers manageTimeKeepers = new ManageTimeKeepers();

		public List<TimeKeeperViewModel> GetTimeKeeperViewModel(UserViewModel uvm)
		{
			List<TimeKeeperModel> tkm = manageTimeKeepers.GetTimeKeepers(uvm);
			List<TimeKeeperViewModel> tkvml = new List<TimeKeeperViewModel>();
			foreach (TimeKeeperModel tm in tkm)
			{
				TimeKeeperViewModel vm = new TimeKeeperViewModel()
				{
					timeKeeper = tm
				};
				tkvml.Add(vm);
			}
			return tkvml;
		}

		/// <summary>
		/// Passes name through unchanged; matching is decided by
		/// ManageTimeKeepers.GetTimeKeepersByName.
		/// </summary>
		public List<TimeKeeperViewModel> GetTimeKeeperViewModelByName(UserViewModel uvm, string name)
		{
			List<TimeKeeperModel> tkm = manageTimeKeepers.GetTimeKeepersByName(uvm, name);
			List<TimeKeeperViewModel> tkvml = new List<TimeKeeperViewModel>();
			foreach (TimeKeeperModel tm in tkm)
			{
				TimeKeeperViewModel vm = new TimeKeeperViewModel()
				{
					timeKeeper = tm
				};
				tkvml.Add(vm);
			}
			return tkvml;
		}

		/// <summary>
		/// The lookup by initials still returns a list, so several matches each get a view model.
		/// </summary>
		public List<TimeKeeperViewModel> GetTimeKeeperViewModelByTimeKeeperInitials(UserViewModel uvm, string TimeKeeperInitials)
		{
			List<TimeKeeperModel> tkm = manageTimeKeepers.GetTimeKeeperByTimeKeeperInitials(uvm, TimeKeeperInitials);
			List<TimeKeeperViewModel> tkvml = new List<TimeKeeperViewModel>();
			foreach (TimeKeeperModel tm in tkm)
			{
				TimeKeeperViewModel vm = new TimeKeeperViewModel()
				{
					timeKeeper = tm
				};
				tkvml.Add(vm);
			}
			return tkvml;
		}

	}
}
