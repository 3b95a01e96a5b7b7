using LorraTia.Common.Models;
using LorraTia.Domain.LawEmail.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawEmail.Service
{
    /// <summary>
    /// E-mail storage contract: reads, saves and deletes for the given user.
    /// </summary>
    public interface IManageLawEmails
    {
        /// <summary>
        /// Paged list of e-mail models.
        /// </summary>
        List<LawEmailModel> GetLawEmails(UserViewModel uvm, Paging paging);

        /// <summary>
        /// Unpaged list of e-mails for a case number.
        /// </summary>
        List<LawEmailModel> GetLawEmailsByCaseNum(UserViewModel uvm, string caseNum);
        
        /// <summary>
        /// Unpaged list of e-mails for a contact number.
        /// </summary>
        List<LawEmailModel> GetLawEmailsByContactNum(UserViewModel uvm, string contactNum);

        /// <summary>
        /// Single e-mail found by its string uid.
        /// </summary>
        LawEmailModel GetLawEmailByUid(UserViewModel uvm, string uid);

        /// <summary>
        /// Builds a new e-mail model with default values.
        /// </summary>
        LawEmailModel CreateDefaultLawEmail(UserViewModel uvm);

        /// <summary>
        /// Gives an empty insert/update model that callers fill in before calling SaveLawEmail.
        /// </summary>
        LawEmailInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm);

        /// <summary>
        /// Overload without a uid. Errors are reported on jsr, which carries a LawEmailModel
        /// payload.
        /// </summary>
        LawEmailModel SaveLawEmail(UserViewModel uvm, LawEmailInsertUpdateModel updateModel, JSResponse<LawEmailModel> jsr);

        /// <summary>
        /// Overload with a uid. Errors are reported on jsr as in the version without one.
        /// </summary>
        LawEmailModel SaveLawEmail(UserViewModel uvm, string uid, LawEmailInsertUpdateModel updateModel, JSResponse<LawEmailModel> jsr);

        //Function to save 'LawEmailModel' with full validation of model to make sure all information is right.
        //No patching used for saving models
        LawEmailModel SaveLawEmail_AllFields(UserViewModel uvm, LawEmailModel insertModel, JSResponse<LawEmailModel> jsr);

        //Function to save 'LawEmailModel' with full validation of model to make sure all information is right.
        //No patching used for saving models
        LawEmailModel SaveLawEmail_AllFields(UserViewModel uvm, string uid, LawEmailModel model, JSResponse<LawEmailModel> jsr);

        /// <summary>
        /// The bool is the only result, since no JSResponse is passed.
        /// </summary>
        bool DeleteLawEmail(UserViewModel uvm, string uid);
    }
}
