/*
 * Wraps one TimeKeeperModel in the timeKeeper field; the constructor leaves that field null, so
 * callers assign it.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.TimeKeeper.Model;

namespace LorraTia.Domain.TimeKeeper.Model
{
	public class TimeKeeperViewModel
	{
		public TimeKeeperModel timeKeeper;

		public TimeKeeperViewModel()
		{
			TimeKeeperModel m = new TimeKeeperModel();
		}
	}
}
