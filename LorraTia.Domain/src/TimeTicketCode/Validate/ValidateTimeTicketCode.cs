/*
 * Checks that a submitted time ticket code exists for the user. When it does not, it marks the
 * JSON response as failed, records an error under the timeTicketCodeNum field, logs the error at
 * the user's log level and returns false.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.TimeTicketCode.Model;
using LorraTia.Domain.TimeTicketCode.Service;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeTicketCode.Validate
{
	public class ValidateTimeTicketCode : IValidateTimeTicketCode
	{
		IManageTimeTicketCodes manageTimeTicketCodes = new ManageTimeTicketCodes();

		Logger log = Logger.Instance;

		string field = "timeTicketCodeNum";
		string message = "";

		public bool TimeTicketCodeExists<T>(
		  UserViewModel uvm,
		  string timeTicketCodeNum,
		  JSResponse<T> jsResponse)
		{
			// The lookup loads all of the user's time ticket codes, so each check costs one full
			// read of the table.
			var tmc = manageTimeTicketCodes.GetTimeTicketCodeByUid(uvm, timeTicketCodeNum);

			// If not found, this will be null
			if (tmc == null)
			{
				jsResponse.success = false;
				message = "TimeTicketCode Validation Error. No TimeTicketCode was found with the submitted ID. ";
				jsResponse.error.Add(field, new List<string> { message });
				log.Log(new LogValue()
				{
					logLevelOfMsg = LogLevel.ERROR,
					logLevelOfLogger = uvm.logLevel,
					message = message,
					username = uvm.user.webUserID
				});
				return false;
			}

			return true;
		}
	}
}
