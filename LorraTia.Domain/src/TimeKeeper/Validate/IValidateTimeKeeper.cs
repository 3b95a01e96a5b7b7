/*
 * Declares bool checks on a timekeeper number, each taking a JSResponse<T> typed by the caller.
 * onlyShowActive is false unless passed, and that default comes from the static type used at the
 * call site.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeKeeper.Validate
{
    public interface IValidateTimeKeeper
    {
        bool TimeKeeperExists<T>(UserViewModel uvm, string timeKeeperNum, JSResponse<T> jsResponse, bool onlyShowActive = false);
        bool TimeKeeperSupplied<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse);
        bool TimeKeeperSuppliedAndExists<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse, bool onlyShowActive = false);
    }
}
