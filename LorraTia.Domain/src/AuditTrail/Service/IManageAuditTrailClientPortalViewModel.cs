/*
 * Contract for client-portal audit trail rows, returned as field-name-to-value dictionaries: one
 * page across several tables, or the rows selected by contact uid and CpShare.
 */
using LorraTia.Domain.AuditTrail.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.AuditTrail.Service
{
    public interface IManageAuditTrailClientPortalViewModel
    {
        List<Dictionary<string, string>> GetAuditTrailClientPortalViewModelwMultiTablePaging(UserViewModel uvm, LorraTia.Common.Models.Paging paging);
       
        List<Dictionary<string, string>> GetAuditTrailUCPVMByContactUidAndCpShare(UserViewModel uvm, string contactUid);
    }
}
