/*
 * Declares the time ticket service contract, and every member takes the caller's UserViewModel
 * first. Its queries select tickets by user, by matter number, by client number or by uid. It also
 * declares a default-ticket factory, an insert/update template, save and patch operations, and
 * delete.
 */
using System.Collections.Generic;
using LorraTia.Common.Models;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicket.Service
{
    public interface IManageTimeTickets
    {
        List<TimeTicketModel> GetTimeTickets(UserViewModel uvm);
        List<TimeTicketModel> GetTimeTicketsByMatterNum(UserViewModel uvm, string matterNum);
        List<TimeTicketModel> GetTimeTicketByClientNum(UserViewModel uvm, string clientNum);
        /// <summary>
        /// Here and in DeleteTimeTicket the uid is typed object, while the save and patch overloads
        /// take a long uid.
        /// </summary>
        TimeTicketModel GetTimeTicketByUid(UserViewModel uvm, object uid);
        TimeTicketModel CreateDefaultTimeTicket(UserViewModel uvm);
        TimeTicketInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm);
        /// <summary>
        /// Save and patch each come as a pair, one without a uid and one with a long uid, and all
        /// four take a TimeTicketInsertUpdateModel plus a JSResponse typed to TimeTicketModel.
        /// </summary>
        TimeTicketModel SaveTimeTicket(UserViewModel uvm, TimeTicketInsertUpdateModel insertModel, JSResponse<TimeTicketModel> jsr);
        TimeTicketModel SaveTimeTicket(UserViewModel uvm, long uid, TimeTicketInsertUpdateModel updateModel, JSResponse<TimeTicketModel> jsr);
        bool DeleteTimeTicket(UserViewModel uvm, object uid);
        TimeTicketModel PatchTimeTicket(UserViewModel uvm, TimeTicketInsertUpdateModel insertModel, JSResponse<TimeTicketModel> jsr);
        TimeTicketModel PatchTimeTicket(UserViewModel uvm, long uid, TimeTicketInsertUpdateModel updateModel, JSResponse<TimeTicketModel> jsr);
    }
}
