/*
 * Declares the note service: paged and type-filtered reads, lookup by uid, default and template
 * creation, saves and patches that take a JSResponse, and deletion by uid.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.LawNote.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawNote.Service
{
    public interface IManageLawNotes
    {
        List<LawNoteModel> GetLawNotes(UserViewModel uvm, Paging paging);

        List<LawNoteModel> GetLawNotesByType(UserViewModel uvm, string type);

        LawNoteModel GetLawNoteByUid(UserViewModel uvm, string uid);

        LawNoteModel CreateDefaultLawNote(UserViewModel uvm);

        LawNoteInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm);

        /// <summary>
        /// Saves and patches each come as a pair, and the C# compiler picks the overload by whether
        /// a string uid is passed.
        /// </summary>
        LawNoteModel SaveLawNote(UserViewModel uvm, LawNoteInsertUpdateModel insertModel, JSResponse<LawNoteModel> jsr);

        LawNoteModel SaveLawNote(UserViewModel uvm, string uid, LawNoteInsertUpdateModel updateModel, JSResponse<LawNoteModel> jsr);

        /// <summary>
        /// Deletion returns only a bool and takes no JSResponse.
        /// </summary>
        bool DeleteLawNote(UserViewModel uvm, string uid);

        LawNoteModel PatchLawNote(UserViewModel uvm, LawNoteInsertUpdateModel insertModel, JSResponse<LawNoteModel> jsr);

        LawNoteModel PatchLawNote(UserViewModel uvm, string uid, LawNoteInsertUpdateModel updateModel, JSResponse<LawNoteModel> jsr);
    }
}
