/*
 * Declares law code checks that return bool and take a JSResponse<T> that is generic over the
 * payload.
 */
using LorraTia.Domain.LawCode.Model;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.LawCode.Validate
{
    public interface IValidateLawCode
    {
        /// <summary>
        /// lawCodeDesc is optional here and on LawCodeSupplied.
        /// </summary>
        bool LawCodeExists<T>(UserViewModel uvm, string CodeType, string Code, JSResponse<T> jsResponse, string lawCodeDesc = "");
        bool LawCodeSupplied<T>(UserViewModel uvm, string CodeType, string Code, JSResponse<T> jsResponse, string lawCodeDesc = "");
        /// <summary>
        /// Takes the code type without a code.
        /// </summary>
        bool LawCodeTypeSupplied<T>(UserViewModel uvm, string CodeType, JSResponse<T> jsResponse);
        /// <summary>
        /// Takes no lawCodeDesc, unlike the first two checks.
        /// </summary>
        bool LawCodeSuppliedAndExists<T>(UserViewModel uvm, string CodeType, string Code, JSResponse<T> jsResponse);
        bool ValidateLawCodeSave<T>(UserViewModel uvm, LawCodeModel model, JSResponse<T> jsResponse);
    }
}
