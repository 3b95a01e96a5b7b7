/*
 * Validates timekeeper references by their number. Failures set jsResponse.success to false, add a
 * message under "timeKeeperNum" and log at Error level.
 */
using System.Collections.Generic;
using LorraTia.Domain.TimeKeeper.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Common;
using LorraTia.Common.Models;


namespace LorraTia.Domain.TimeKeeper.Validate
{
	public class ValidateTimeKeeper : IValidateTimeKeeper
	{
		private IManageTimeKeepers manageTimeKeepers = new ManageTimeKeepers();
		private Logger log = Logger.Instance;
		private string field = "timeKeeperNum";
		private string message = "";

		/// <summary>
		/// The inactive rejection applies only when onlyShowActive is true and inactive is exactly
		/// true. A null inactive flag passes.
		/// </summary>
		public bool TimeKeeperExists<T>(UserViewModel uvm, string timeKeeperNum, JSResponse<T> jsResponse, bool onlyShowActive = false)
		{
			var model = manageTimeKeepers.GetTimeKeeperByUid(uvm, timeKeeperNum);
			if (model == null)
			{
				jsResponse.success = false;
				message = "TimeKeeper Validation Error. No TimeKeeper was found with the submitted ID. ";
				jsResponse.error.Add(field, new List<string> { message });
				log.Log(new LogValue
				{
					logLevelOfMsg = LogLevel.Error,
					logLevelOfLogger = uvm.logLevel,
					message = message,
					username = uvm.user.webUserID
				});
				return false;
			}
			if(model.inactive == true && onlyShowActive == true)
            {
				jsResponse.success = false;
				message = "TimeKeeper Validation Error. TimeKeeper selected is inactive. ";
				jsResponse.error.Add(field, new List<string> { message });
				log.Log(new LogValue
				{
					logLevelOfMsg = LogLevel.Error,
					logLevelOfLogger = uvm.logLevel,
					message = message,
					username = uvm.user.webUserID
				});
				return false;
			}
			return true;
		}

		public bool TimeKeeperSupplied<T>(UserViewModel uvm, string timeKeeperNum, JSResponse<T> jsResponse)
		{
			if (string.IsNullOrWhiteSpace(timeKeeperNum))
			{
				jsResponse.success = false;
				message = "TimeKeeper Validation Error. TimeKeeper is required and was not supplied. ";
				jsResponse.error.Add(field, new List<string> { message });
				log.Log(new LogValue
				{
					logLevelOfMsg = LogLevel.Error,
					logLevelOfLogger = uvm.logLevel,
					message = message,
					username = uvm.user.webUserID
				});
				return false;
			}
			return true;
		}

		/// <summary>
		/// Existence, and activity when asked for, is checked only after the number is found
		/// present, so at most one message is added.
		/// </summary>
		public bool TimeKeeperSuppliedAndExists<T>(UserViewModel uvm, string timeKeeperNum, JSResponse<T> jsResponse, bool onlyShowActive = false)
		{
			if (TimeKeeperSupplied<T>(uvm, timeKeeperNum, jsResponse))
			{
				if (TimeKeeperExists<T>(uvm, timeKeeperNum, jsResponse, onlyShowActive))
				{
					return true;
				}
			}
			return false;
		}
	}
}
