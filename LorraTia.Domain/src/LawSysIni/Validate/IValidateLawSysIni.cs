using LorraTia.Common.Models;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.LawSysIni.Validate
{
    /// <summary>
    /// System-setting checks. Each returns a bool and reports problems on the JSResponse&lt;T&gt;.
    /// </summary>
    public interface IValidateLawSysIni
    {
        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the 'value' that's given from Model and a full JSResponse class type request verification.
        bool LawSysIniValueSupplied<T>(UserViewModel uvm, string value, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the 'name' that's given from Model and a full JSResponse class type request verification.
        bool LawSysIniNameSupplied<T>(UserViewModel uvm, string name, JSResponse<T> jsResponse);

        /// <summary>
        /// Checks a whole LawSysIniModel instead of a single name or value.
        /// </summary>
        bool ValidateLawSysIniSave<T>(UserViewModel uvm, LawSysIniModel model, JSResponse<T> jsResponse);
    }
}
