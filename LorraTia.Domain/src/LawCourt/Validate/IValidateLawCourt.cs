/*
 * Declares law court checks keyed by a court id string. Each returns bool and takes a
 * JSResponse<T> that is generic over the response payload.
 */
using LorraTia.Domain.LawCourt.Model;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.LawCourt.Validate
{
    public interface IValidateLawCourt
    {
        bool LawCourtExists<T>(UserViewModel uvm, string lawCourtId, JSResponse<T> jsResponse);
        bool LawCourtSupplied<T>(UserViewModel uvm, string lawCourtId, JSResponse<T> jsResponse);
        bool LawCourtSuppliedAndExists<T>(UserViewModel uvm, string lawCourtId, JSResponse<T> jsResponse);
    }
}
