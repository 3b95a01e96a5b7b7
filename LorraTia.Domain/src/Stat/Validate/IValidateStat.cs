/*
 * Declares bool checks on a stat identified by a type and option id pair, plus insert and update
 * checks on a whole StatModel. Each check takes a JSResponse<T> typed by the caller.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Stat.Validate
{
    public interface IValidateStat
    {
        bool StatExists<T>(UserViewModel uvm, string type, string optionId, JSResponse<T> jsResponse);
        bool StatSupplied<T>(UserViewModel uvm, string type, string optionId, JSResponse<T> jsResponse);
        bool StatSuppliedAndExists<T>(UserViewModel uvm, string type, string optionId, JSResponse<T> jsResponse);
        bool ValidateStatUpdate<T>(UserViewModel uvm, StatModel model, JSResponse<T> jsResponse);
        bool ValidateStatInsert<T>(UserViewModel uvm, StatModel model, JSResponse<T> jsResponse);
    }
}
