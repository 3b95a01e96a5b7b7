/*
 * Declares the version-3 matter operations: paged and keyed lookups, a default matter, an
 * insert/update template, full saves, partial patches and deletion. Every method takes a
 * UserViewModel first. Saves and patches take a JSResponse<MatterModel> as well as returning a
 * MatterModel, while DeleteMatterV3 returns only a bool.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Matter.Service
{
    public interface IManageMattersV3
    {
        List<MatterModel> GetMattersV3(UserViewModel uvm,Paging paging);
        MatterModel GetMatterByUIDV3(UserViewModel uvm, string uid);
        MatterModel GetMatterByUID_NoRestrictionsV3(UserViewModel uvm, string uid);
        List<MatterModel> GetMattersByCaseNumV3(UserViewModel uvm, string caseNum);
        MatterModel CreateDefaultMatterV3(UserViewModel uvm);
        /// <summary>
        /// Returns MatterInsertUpdateModel, the type both SaveMatterV3 overloads accept, so its
        /// result can be filled in and passed to a save.
        /// </summary>
        MatterInsertUpdateModel GetInsertUpdateTemplateV3(UserViewModel uvm);
        MatterModel SaveMatterV3(UserViewModel uvm, MatterInsertUpdateModel insertModel, JSResponse<MatterModel> jsr);
        MatterModel SaveMatterV3(UserViewModel uvm, string uid, MatterInsertUpdateModel insertModel, JSResponse<MatterModel> jsr);
        MatterModel PatchMatterV3(UserViewModel uvm, MatterCustomFieldModel insertModel, JSResponse<MatterModel> jsr);
        MatterModel PatchMatterV3(UserViewModel uvm, string uid, MatterCustomFieldModel updateModel, JSResponse<MatterModel> jsr);
        bool DeleteMatterV3(UserViewModel uvm, string uid);
        List<MatterWithMatterExtModel> GetMattersWithMatterExtV3(UserViewModel uvm, Paging paging);
        List<MatterWithMatterExtModel> GetMattersWithOutMatterExtV3(UserViewModel uvm, Paging paging);
    }
}
