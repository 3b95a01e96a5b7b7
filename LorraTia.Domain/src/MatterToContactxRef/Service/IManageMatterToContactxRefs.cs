/*
 * Declares create, read, update and delete operations for MatterToContactxRefModel records,
 * reached from either side. A lookup can start from one matter or contact uid, or from a list of
 * matter or contact models. Saves take an insert/update model and a JSResponse and return the
 * stored model, and deletion takes a JSResponse<bool>.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.MatterToContactxRef.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.MatterToContactxRef.Service
{
    public interface IManageMatterToContactxRefs
    {
        List<MatterToContactxRefModel> GetMatterToContactxRefs(UserViewModel uvm);
        MatterToContactxRefModel GetMatterToContactxRefByUID(UserViewModel uvm, string uid);
        MatterToContactxRefModel CreateDefaultMatterToContactxRef(UserViewModel uvm);
        /// <summary>
        /// Returns the same type that both SaveMatterToContactxRef overloads accept.
        /// </summary>
        MatterToContactxRefInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm);        
        List<MatterToContactxRefModel> GetMatterToContactxRefsByMatterUID(UserViewModel uvm, string matteruid);
        List<MatterToContactxRefModel> GetMatterToContactxRefsByMatterUIDs(UserViewModel uvm, List<MatterModel> matters);
        List<MatterToContactxRefModel> GetMatterToContactxRefsByContactUID(UserViewModel uvm, string contactuid);
        /// <summary>
        /// Takes ContactModel items even though the parameter is named matters.
        /// </summary>
        List<MatterToContactxRefModel> GetMatterToContactxRefsByContactUIDs(UserViewModel uvm, List<ContactModel> matters);
        MatterToContactxRefModel SaveMatterToContactxRef(UserViewModel uvm, MatterToContactxRefInsertUpdateModel insertModel, JSResponse<MatterToContactxRefModel> jsr);
        MatterToContactxRefModel SaveMatterToContactxRef(UserViewModel uvm, string uid, MatterToContactxRefInsertUpdateModel updateModel, JSResponse<MatterToContactxRefModel> jsr);
        bool DeleteMatterToContactxRef(UserViewModel uvm, string uid, JSResponse<bool> jsr);
    }
}
