/*
 * Declares delta checks that return bool. DeltaDatesAreValid also hands back DateTime values for
 * its string begin and end dates through out parameters.
 */
using LorraTia.Domain.User.Model;
using System;
using LorraTia.Common.Models;

namespace LorraTia.Domain.Delta.Validate
{
    public interface IValidateDelta
    {
        bool DeltaExists<T>(UserViewModel uvm, string deltaNum, JSResponse<T> jsResponse);
        bool DeltaSupplied<T>(UserViewModel uvm, string deltaNum, JSResponse<T> jsResponse);
        /// <summary>
        /// Takes a domain string, while the two sibling checks take a delta number.
        /// </summary>
        bool DeltaSuppliedAndExists<T>(UserViewModel uvm, string deltaDomain, JSResponse<T> jsResponse);
        bool DeltaDatesAreValid<T>(UserViewModel uvm, string beginDate, string endDate, JSResponse<T> jsResponse, out DateTime dtmBeginDate, out DateTime dtmEndDate);

    }
}
