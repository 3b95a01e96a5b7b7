using LorraTia.Common.Models;
using LorraTia.Domain.LawNote.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.LawNote.Validate
{
    /// <summary>
    /// Note checks. Each returns a bool and reports problems through the JSResponse&lt;T&gt; passed
    /// in.
    /// </summary>
    public interface IValidateLawNote
    {
        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs errors and 
        //the number 'lawNoteNum' and a full JSResponse class type request verification.
        bool LawNoteExists<T>(UserViewModel uvm, string lawNoteNum, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the 'Code' and a full JSResponse class type request verification.
        bool LawNoteSupplied<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the LawNoteModel contains pretty much all needed bits of info the user could possibly need.
        // and a full JSResponse class type request verification.
        bool ValidateLawNoteSave<T>(UserViewModel uvm, LawNoteModel model, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on logging.
        //errors if any to see if 'Code' exists and a full JSResponse class type request verification or to see if it exists or not.
        bool LawNoteSuppliedAndExists<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse);

        /// <summary>
        /// Same parameters as ValidateLawNoteSave, so it is chosen by name for the patch path.
        /// </summary>
        bool ValidateLawNoteSave_PatchUpdate<T>(UserViewModel uvm, LawNoteModel model, JSResponse<T> jsResponse);
    }
}
