/*
 * Declares zip checks returning bool and generic over the JSResponse payload; the existence and
 * combined checks take both a code type and a code, while each supply check takes only one.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Zip.Validate
{
    public interface IValidateZip
    {
        bool ZipExists<T>(UserViewModel uvm, string CodeType, string Code, JSResponse<T> jsResponse);
        bool ZipSupplied<T>(UserViewModel uvm, string Code,  JSResponse<T> jsResponse);
        bool ZipTypeSupplied<T>(UserViewModel uvm, string CodeType,  JSResponse<T> jsResponse);
        bool ZipSuppliedAndExists<T>(UserViewModel uvm, string CodeType, string Code,  JSResponse<T> jsResponse);
        /// <summary>
        /// This check also takes city and state strings beside the code type and code.
        /// </summary>
        bool ZipMatchesCityState<T>(UserViewModel uvm, string CodeType, string Code, 
            string city, string state, JSResponse<T> jsResponse);
    }
}
