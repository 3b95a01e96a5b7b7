using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.LawDictCustomTable.Validate
{
    /// <summary>
    /// Custom-table checks. Each returns a bool and reports problems through the
    /// JSResponse&lt;T&gt; passed in.
    /// </summary>
    public interface IValidateLawDictCustomTable
    {
        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs errors and 
        //the name of the table, name of the field, and a JSResponse type used to see if the request is valid.
        bool LawDictCustomTableExists<T>(UserViewModel uvm, string tableName, string fieldName, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the field that works closely with the user request and the JSResponse type used to see if the request is valid.
        bool LawDictCustomTableSupplied<T>(UserViewModel uvm, string fieldName, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the name of the table, name of the field that works closely with the user request, and the JSResponse type used to see if the request is valid
        bool LawDictCustomTableSuppliedAndExists<T>(UserViewModel uvm, string tableName, string fieldName, JSResponse<T> jsResponse);
    }
}
