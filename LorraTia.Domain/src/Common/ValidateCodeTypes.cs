using System.Collections.Generic;
using System.Linq;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.TimeTicketType.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Common
{
    /// <summary>
    /// Code checks in the pattern of ValidateTimeType: a refused value puts a message under its
    /// field in jsResponse.error and gives false.
    /// </summary>
    internal static class CodeCheck
    {
        internal static bool Refuse<T>(UserViewModel uvm, JSResponse<T> jsResponse, string field, string message)
        {
            jsResponse.success = false;
            jsResponse.error[field] = new List<string>() { message };
            Logger.Instance.Log(new LogValue { logLevelOfMsg = LogLevel.WARN, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user?.webUserID });
            return false;
        }
    }

    /// <summary>Bill status of notes, emails and events: blank (not billable), P (pending) or B (billed).</summary>
    public class ValidateBillingStatusType
    {
        private static readonly string[] statuses = { "", "P", "B" };

        public bool BillingStatusTypeValid<T>(UserViewModel uvm, string billStatus, JSResponse<T> jsResponse)
        {
            if (statuses.Contains((billStatus ?? "").Trim().ToUpper()))
                return true;
            return CodeCheck.Refuse(uvm, jsResponse, "billStatus", "Bill Status Validation Error. The Bill Status supplied is not a valid value. ");
        }

        public bool BillingStatusTypeValid_Event<T>(UserViewModel uvm, string billStatus, JSResponse<T> jsResponse)
        {
            return BillingStatusTypeValid(uvm, billStatus, jsResponse);
        }
    }

    /// <summary>A time ticket's billing type: one of the time ticket type codes.</summary>
    public class ValidateBillingType
    {
        public bool BillingTypeSuppliedAndValid<T>(UserViewModel uvm, string type, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(type))
                return CodeCheck.Refuse(uvm, jsResponse, "type", "Billing Type Validation Error. Billing Type is required and was not supplied. ");
            if (!TimeTicketTypeModelMap.getTimeTicketType().Any(t => t.typeCode == type))
                return CodeCheck.Refuse(uvm, jsResponse, "type", "Billing Type Validation Error. The Billing Type supplied is not a valid value. ");
            return true;
        }
    }

    /// <summary>
    /// The record a time ticket comes from (abdb_uid): blank, or a two-digit record type followed
    /// by the record's uid (02 event, 04 note).
    /// </summary>
    public class ValidateAbDBType
    {
        public bool AbDBTypeValid<T>(UserViewModel uvm, string abdb_uid, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(abdb_uid))
                return true;
            if (abdb_uid.Length > 2 && char.IsDigit(abdb_uid[0]) && char.IsDigit(abdb_uid[1]))
                return true;
            return CodeCheck.Refuse(uvm, jsResponse, "abdb_uid", "Source Record Validation Error. The source record supplied is not a valid value. ");
        }
    }

    /// <summary>A call note's result: Called, LeftMsg, NoAnswer or TalkedGfe (or none).</summary>
    public class ValidateCallResultType
    {
        private static readonly string[] results = { "Called", "LeftMsg", "NoAnswer", "TalkedGfe" };

        public bool CallResultTypeValid<T>(UserViewModel uvm, string result, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(result) || results.Contains(result.Trim()))
                return true;
            return CodeCheck.Refuse(uvm, jsResponse, "result", "Result Validation Error. The Result supplied is not a valid value. ");
        }
    }
}
