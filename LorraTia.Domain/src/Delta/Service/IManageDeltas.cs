/*
 * Declares the DomainType enum and a paged delta query whose domain and date bounds arrive as
 * strings.
 */
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;

namespace LorraTia.Domain.Delta.Service
{
    public enum DomainType { Contact, Matter, Event, Event_Task }

    public interface IManageDeltas
    {
        /// <summary>
        /// Returns object, so callers must cast the result.
        /// </summary>
        object GetDeltas<T>(UserViewModel uvm, string domain, string beginDate, string endDate, Paging paging, JSResponse<T> jsResponse);

    }
}
