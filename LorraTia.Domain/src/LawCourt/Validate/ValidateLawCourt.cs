/*
 * Checks the law court id sent with a request. On failure it marks jsResponse unsuccessful, adds a
 * message under the "lawCourtId" key and logs it at error level with the user's web id.
 * LawCourtSupplied requires a non-blank id. LawCourtExists lets a blank id pass and otherwise
 * requires ManageLawCourts to find it. LawCourtSuppliedAndExists runs the two checks in order and
 * stops at the first failure, so a blank id records only the "not supplied" error. The message
 * field is shared instance state and is overwritten on each failure.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.LawCourt.Service;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace LorraTia.Domain.LawCourt.Validate
{
    public class ValidateLawCourt : IValidateLawCourt
    {
        IManageLawCourts manageLawCourts = new ManageLawCourts();
        Logger log = Logger.Instance;

        string field = "lawCourtId";
        string message = "";

        public bool LawCourtExists<T>(UserViewModel uvm, string lawCourtId, JSResponse<T> jsResponse)
        {
            // A missing id counts as valid here, so this check alone suits an optional field.
            if(string.IsNullOrWhiteSpace(lawCourtId))
            {
                return true;
            }
            else
            {
                // The lookup goes through GetLawCourtById, which asks for a comparison that is not
                // case-sensitive.
                var lawCourt = manageLawCourts.GetLawCourtById(uvm, lawCourtId);

                if (lawCourt == null)
                {
                    jsResponse.success = false;
                    message = "Law Court Validation Error. No Law Court was found with the submitted ID. ";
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

        public bool LawCourtSupplied<T>(UserViewModel uvm, string lawCourtId, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(lawCourtId))
            {
                jsResponse.success = false;
                message = "Law Court Validation Error. Law Court Id is required and was not supplied. ";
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
        public bool LawCourtSuppliedAndExists<T>(UserViewModel uvm, string lawCourtId, JSResponse<T> jsResponse)
        {
            // The nested checks short-circuit, so the existence lookup, and any database call it
            // makes, is skipped when no id was supplied.
            if(this.LawCourtSupplied(uvm, lawCourtId, jsResponse))
            {
                if(this.LawCourtExists(uvm, lawCourtId, jsResponse))
                {
                    return true;
                }
            }
            return false;
        }


    }
}
