/*
 * Validates statistics for ManageStats. Inserts need a type, an option and an operator user;
 * updates also need an existing row for that user, type and option. Each failure sets
 * jsResponse.success to false, adds its message under the "statNum" key and logs it at Error
 * level. ManageStats creates ValidateStat only inside its save methods, so constructing either
 * class does not recurse.
 */
using System.Collections.Generic;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.Stat.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;

namespace LorraTia.Domain.Stat.Validate
{
	public class ValidateStat : IValidateStat
	{
		private IManageStats manageStatsExt = new ManageStats();
		private Logger log = Logger.Instance;
		private string field = "statNum";
		/// <summary>
		/// Shared by the checks and holds the last failure message of this instance.
		/// </summary>
		private string message = "";

		public bool StatExists<T>(UserViewModel uvm, string type, string optionId, JSResponse<T> jsResponse)
		{
			var model = manageStatsExt.GetStatsByUserIDTypeAndOption(uvm, type, optionId);
			if (model == null)
			{
				jsResponse.success = false;
				message = "Stat Validation Error. No Stat was found with the submitted ID. ";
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

		public bool StatSupplied<T>(UserViewModel uvm, string type, string optionId, JSResponse<T> jsResponse)
		{
			// Checks the operator taken from uvm, the same value MapStatDefaults writes into
			// model.userId, rather than model.userId itself.
			string userId = uvm?.user?.appOperator;
			IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
			if (string.IsNullOrWhiteSpace(type)
				|| string.IsNullOrWhiteSpace(optionId)
				|| string.IsNullOrWhiteSpace(userId)
				)
			{
				jsResponse.success = false;
				message = "Stat Validation Error. Stat requires a type, option and user.  At least one was not supplied. ";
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
		/// Short-circuits, so the existence query runs only when the inputs are present and at most
		/// one message is added per call.
		/// </summary>
		public bool StatSuppliedAndExists<T>(UserViewModel uvm, string type, string optionId, JSResponse<T> jsResponse)
		{
			if (StatSupplied<T>(uvm, type, optionId, jsResponse))
			{
				if (StatExists<T>(uvm, type, optionId, jsResponse))
				{
					return true;
				}
			}
			return false;
		}

		public bool ValidateStatUpdate<T>(UserViewModel uvm, StatModel model, JSResponse<T> jsResponse)
		{
			bool retVal = true;

			if (!StatSuppliedAndExists<T>(uvm, model.type, model.optionId, jsResponse))
				retVal = false;

			return retVal;
		}

		public bool ValidateStatInsert<T>(UserViewModel uvm, StatModel model, JSResponse<T> jsResponse)
		{
			bool retVal = true;

			if (!StatSupplied<T>(uvm, model.type, model.optionId, jsResponse))
				retVal = false;

			return retVal;
		}
	}
}
