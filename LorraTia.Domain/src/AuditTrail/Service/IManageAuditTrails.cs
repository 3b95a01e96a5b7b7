/*
 * Contract for reading audit trail records: law records paged, filtered by type or fetched by uid,
 * and accounting records paged. Law and accounting records use separate model types.
 */
using LorraTia.Domain.AuditTrail.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.AuditTrail.Service
{
    public interface IManageAuditTrails
    {
      
        List<AuditTrailLawModel> GetAuditTrailsLaw(UserViewModel uvm, LorraTia.Common.Models.Paging paging);
        List<AuditTrailLawModel> GetAuditTrailsByType(UserViewModel uvm, string type);

        AuditTrailLawModel GetAuditTrailByUid(UserViewModel uvm, string uid);

        List<AuditTrailAcctgModel> GetAuditTrailsAcctg(UserViewModel uvm, LorraTia.Common.Models.Paging paging);
    }
}
