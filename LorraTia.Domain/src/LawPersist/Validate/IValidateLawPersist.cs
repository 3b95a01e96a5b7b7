using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.LawPersist.Validate
{
    /// <summary>
    /// Checks that a name or value is present. Each returns a bool and reports problems on the
    /// JSResponse&lt;T&gt;.
    /// </summary>
    public interface IValidateLawPersist
    {
        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the 'value' that's given from Model and a full JSResponse class type request verification.
        bool LawPersistValueSupplied<T>(UserViewModel uvm, string value, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the 'name' that's given from Model and a full JSResponse class type request verification.
        bool LawPersistNameSupplied<T>(UserViewModel uvm, string name, JSResponse<T> jsResponse);
    }
}
