/*
 * Declares StatModel reads, saves and deletion. Lookup and deletion identify a stat by a type
 * string and an option id string, while one save overload takes a long uid.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Stat.Service
{
    public interface IManageStats
    {
        List<StatModel> GetStats(UserViewModel uvm);
        StatModel GetStatsByUserIDTypeAndOption(UserViewModel uvm, string type, string optionid);
        StatModel CreateDefaultStat(UserViewModel uvm);
        void UpsertStat<T>(UserViewModel uvm, StatModel model, JSResponse<T> jsr);
        StatModel SaveStat<T>(UserViewModel uvm, StatModel model, JSResponse<T> jsr);
        /// <summary>
        /// old is optional and is null when the caller leaves it out.
        /// </summary>
        StatModel SaveStat<T>(UserViewModel uvm, long uid, StatModel model, JSResponse<T> jsr, StatModel old = null);
        bool DeleteStat(UserViewModel uvm, string type, string optionid);
    }
}
