/*
 * Declares matter checks that each return bool and take a JSResponse<T>. The caller picks T, so
 * one validator serves responses of any payload type. Key checks work on a case number or uid.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Matter.Validate
{
    public interface IValidateMatter
    {
        bool CaseNumExists<T>(UserViewModel uvm, string caseNum, JSResponse<T> jsResponse);
        bool MatterExistsByUid<T>(UserViewModel uvm, string uid, JSResponse<T> jsResponse);
        bool CaseNumSupplied<T>(UserViewModel uvm, string caseNum, JSResponse<T> jsResponse);
        bool CaseNumSuppliedAndExists<T>(UserViewModel uvm, string matterNum, JSResponse<T> jsResponse);
        bool CaseNumSuppliedAndForcedToBeUnique<T>(UserViewModel uvm, MatterModel model, JSResponse<T> jsResponse);
        /// <summary>
        /// The save checks take a MatterModel rather than the MatterInsertUpdateModel that the
        /// IManageMattersV3 saves receive.
        /// </summary>
        bool ValidateMatterSave_Insert<T>(UserViewModel uvm, MatterModel model, JSResponse<T> jsResponse);
        bool ValidateMatterSave_Update<T>(UserViewModel uvm, MatterModel model, JSResponse<T> jsResponse);
        bool ValidateMatterSave_PatchUpdate<T>(UserViewModel uvm, MatterModel model, JSResponse<T> jsResponse);
    }
}
