using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawDict.Validate
{
    /// <summary>
    /// Data-dictionary checks. Each returns a bool, and problems are reported through the
    /// JSResponse&lt;T&gt;, whatever its payload type.
    /// </summary>
    public interface IValidateLawDict
    {
        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs errors and 
        //the name of the table, name of the field, and a JSResponse type used to see if the request is valid.
        bool LawDictExists<T>(UserViewModel uvm, string tableName, string fieldName, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the field that works closely with the user request and the JSResponse type used to see if the request is valid.
        bool LawDictSupplied<T>(UserViewModel uvm, string fieldName, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on log and in the event of an error:, logs such errors and 
        //the name of the table, name of the field that works closely with the user request, and the JSResponse type used to see if the request is valid
        bool LawDictSuppliedAndExists<T>(UserViewModel uvm, string tableName, string fieldName, JSResponse<T> jsResponse);

        //Input: the user's UserViewModel that contains info on log and in the event of an error: logs such errors, name of the table, list of name of the field that works closely with the user request, and the JSResponse type used to see if the request is valid
        bool LawDictUserDefinedFieldsAreValid<T>(UserViewModel uvm, string tableName, List<string> fieldNames, JSResponse<T> jsResponse);

        /// <summary>
        /// Same parameters as LawDictUserDefinedFieldsAreValid, so callers pick the variant by name
        /// only.
        /// </summary>
        bool LawDictUserDefinedFieldsAreValid2<T>(UserViewModel uvm, string tableName, List<string> fieldNames, JSResponse<T> jsResponse);

        /// <summary>
        /// Again the same parameters as the other list-based variants; only the method name tells
        /// them apart.
        /// </summary>
        bool LawDictUserDefinedFieldsAreValid3<T>(UserViewModel uvm, string tableName, List<string> fieldNames, JSResponse<T> jsResponse);

        /// <summary>
        /// Takes the update model as object instead of a list of field names, so a model of any
        /// type can be passed.
        /// </summary>
        bool LawDictUserDefinedFieldsAreValid4<T>(UserViewModel uvm, string tableName, object updateModel, JSResponse<T> jsResponse);
    }
}
