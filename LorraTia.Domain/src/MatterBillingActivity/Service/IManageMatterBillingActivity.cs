/*
 * Declares billing reads that return each result as a list of string-to-string dictionaries. Rows
 * carry no typed columns, so callers read values by key and parse numbers or dates themselves.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.MatterBillingActivity.Service
{
    public interface IManageMatterBillingActivity
    {
        List<Dictionary<string, string>> GetMBA(UserViewModel uvm, string ClientNum, string MatterNum);
        List<Dictionary<string, string>> GetMBAByClientNumAndMatterNum(UserViewModel uvm, string ClientNum, string MatterNum);
        List<Dictionary<string, string>> GetARByClientNumAndMatterNum(UserViewModel uvm, string ClientNum, string MatterNum);
        /// <summary>
        /// FromDate and ToDate are plain strings, so the signature fixes no date format or range.
        /// </summary>
        List<Dictionary<string, string>> GetBilledTimeTickets(UserViewModel uvm, string MatterNum, string TimeKeeper, string FromDate, string ToDate);
        List<Dictionary<string, string>> GetUnBilledTimeTickets(UserViewModel uvm, string MatterNum, string TimeKeeper, string FromDate, string ToDate);
        List<Dictionary<string, string>> GetLastClientPaymentByClientNumAndMatterNum(UserViewModel uvm, string ClientNum, string MatterNum);
    }
}
