/*
 * Declares zip checks that report each failure on the given JSResponse. They cover whether a code
 * was supplied, whether its type was supplied, whether the code exists, the combined
 * supplied-and-exists check, and whether the code matches a city and state.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Zip.Service;


namespace LorraTia.Domain.Zip.Validate
{
    interface IValidateZip
    {
        bool ZipExists<T>(UserViewModel uvm, string CodeType, string Code, JSResponse<T> jsResponse);

        bool ZipSupplied<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse);

        bool ZipTypeSupplied<T>(UserViewModel uvm, string CodeType, JSResponse<T> jsResponse);

        bool ZipSuppliedAndExists<T>(UserViewModel uvm, string CodeType, string Code, JSResponse<T> jsResponse);

        bool ZipMatchesCityState<T>(UserViewModel uvm, string CodeType, string Code, string city, string state, JSResponse<T> jsResponse);
    }
}
