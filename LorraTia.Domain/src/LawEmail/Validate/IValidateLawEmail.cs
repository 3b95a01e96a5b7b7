using LorraTia.Common.Models;
using LorraTia.Domain.LawEmail.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.LawEmail.Validate
{
    /// <summary>
    /// E-mail checks. Each returns a bool and reports problems through the JSResponse&lt;T&gt;
    /// passed in.
    /// </summary>
    public interface IValidateLawEmail
    {
        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs errors and 
        //the number 'lawEmailNum' and a full JSResponse class type request verification.
        bool LawEmailExists<T>(UserViewModel uvm, string lawEmailNum, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the 'Code' and a full JSResponse class type request verification.
        bool LawEmailSupplied<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the LawEmailModel contains pretty much all needed bits of info the user could possibly need.
        bool ValidateLawEmailSave<T>(UserViewModel uvm, LawEmailModel model, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the LawEmailModel contains pretty much all needed bits of info the user could possibly need.
        // and a full JSResponse class type request verification.
        bool ValidateLawEmailSave_Oladdin<T>(UserViewModel uvm, LawEmailModel model, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on logging.
        //errors if any to see if 'Code' exists and a full JSResponse class type request verification or to see if it exists or not.
        bool LawEmailSuppliedAndExists<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse);
    }
}
