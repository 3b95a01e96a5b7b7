using LorraTia.Common.Models;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Matter.Service
{
    /// <summary>
    /// Matter storage contract: reads, saves, patches and deletes.
    /// </summary>
    public interface IManageMatters
    {
        /// <summary>
        /// Paged matters for the user.
        /// </summary>
        List<MatterModel> GetMatters(UserViewModel uvm, Paging paging);

        //Bypasses the restrictions/filters
        List<MatterModel> GetMatters_EW_NoLawQueryRestrictions(UserViewModel uvm, Paging paging);

        /// <summary>
        /// Returns a list even though it is looked up by uid; GetMatterByUID returns a single
        /// matter.
        /// </summary>
        List<MatterModel> GetMattersByUID(UserViewModel uvm, string uid);

        /// <summary>
        /// Single matter found by its string uid.
        /// </summary>
        MatterModel GetMatterByUID(UserViewModel uvm, string uid);

        //This is for getting a new bit of data, but it bypasses the restrictions on what a user is allowed to sometimes see
        // This is used for direct retreval of data not brought up through the grid and with the sole intent to get the data to a user.
        MatterModel GetMatterByUID_NoRestrictions(UserViewModel uvm, string uid);

        /// <summary>
        /// Unpaged list for a case number.
        /// </summary>
        List<MatterModel> GetMattersByCaseNum(UserViewModel uvm, string caseNum);

        /// <summary>
        /// Builds a new matter model with default values.
        /// </summary>
        MatterModel CreateDefaultMatter(UserViewModel uvm);

        /// <summary>
        /// Gives an empty insert/update model to fill in before saving.
        /// </summary>
        MatterInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm);

        /// <summary>
        /// Overload without a uid. Errors are reported on jsr.
        /// </summary>
        MatterModel SaveMatter(UserViewModel uvm, MatterInsertUpdateModel insertModel, JSResponse<MatterModel> jsr);

        /// <summary>
        /// Overload with a uid. Errors are reported on jsr.
        /// </summary>
        MatterModel SaveMatter(UserViewModel uvm, string uid, MatterInsertUpdateModel insertModel, JSResponse<MatterModel> jsr);

        /// <summary>
        /// Patch takes a MatterCustomFieldModel, not the insert/update model that save uses.
        /// </summary>
        MatterModel PatchMatter(UserViewModel uvm, MatterCustomFieldModel insertModel, JSResponse<MatterModel> jsr);

        /// <summary>
        /// Patch overload with a uid. Errors are reported on jsr.
        /// </summary>
        MatterModel PatchMatter(UserViewModel uvm, string uid, MatterCustomFieldModel updateModel, JSResponse<MatterModel> jsr);

        /// <summary>
        /// The bool is the only result, since no JSResponse is passed.
        /// </summary>
        bool DeleteMatter(UserViewModel uvm, string uid);

        /// <summary>
        /// Paged matters that include MatterExt data.
        /// </summary>
        List<MatterWithMatterExtModel> GetMattersWithMatterExt(UserViewModel uvm, Paging paging);

        /// <summary>
        /// Same result type as the call above, but the name says MatterExt is left out.
        /// </summary>
        List<MatterWithMatterExtModel> GetMattersWithOutMatterExt(UserViewModel uvm, Paging paging);
    }
}
