/*
 * Contract for audit trail view models for a user: a page of them, those of one type, one by uid,
 * or a new default instance. The last presumably serves as a starting value.
 */
using LorraTia.Domain.AuditTrail.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.AuditTrail.Service
{
    public interface IManageAuditTrailViewModels
    {
        List<AuditTrailViewModel> GetAuditTrailViewModel(UserViewModel uvm, LorraTia.Common.Models.Paging paging);
        List<AuditTrailViewModel> GetAuditTrailViewModelByType(UserViewModel uvm, string type);
        AuditTrailViewModel GetAuditTrailViewModelByUid(UserViewModel uvm, string uid);
        AuditTrailViewModel CreateDefaultAuditTrailViewModel(UserViewModel uvm);
    }
}
