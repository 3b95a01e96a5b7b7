/*
 * Holds the caller-editable fields of a time ticket, used for insert and update requests. The copy
 * constructor takes these fifteen values from a TimeTicketModel and leaves behind that model's
 * uid, ticket number, invoice, billing and timestamp data.
 */
using System;

namespace LorraTia.Domain.TimeTicket.Model
{
    public class TimeTicketInsertUpdateModel
    {
        public TimeTicketInsertUpdateModel()
        {
        }

        /// <summary>
        /// Copies field by field, so a property added to this class must also be added here and in
        /// TimeTicketModel's converting constructor, or it is dropped on conversion.
        /// </summary>
        public TimeTicketInsertUpdateModel(TimeTicketModel timeTicketModel)
        {
            timeKeeper = timeTicketModel.timeKeeper;
            date = timeTicketModel.date;
            hours = timeTicketModel.hours;
            type = timeTicketModel.type;
            taskCode = timeTicketModel.taskCode;
            taxStatus = timeTicketModel.taxStatus;
            flatRateAmount = timeTicketModel.flatRateAmount;
            text = timeTicketModel.text;
            onHold = timeTicketModel.onHold;
            nonBillableHours = timeTicketModel.nonBillableHours;
            activityCode = timeTicketModel.activityCode;
            clientNum = timeTicketModel.clientNum;
            matterNum = timeTicketModel.matterNum;
            abdb_uid = timeTicketModel.abdb_uid;
            masterMatterNum = timeTicketModel.masterMatterNum;
        }

        public String timeKeeper { get; set; }
        public DateTime? date { get; set; }
        /// <summary>
        /// Hours travel as strings, and ValidateTimeTicket parses them as decimal.
        /// </summary>
        public String hours { get; set; }
        public String type { get; set; }
        public String taskCode { get; set; }
        public String taxStatus { get; set; }
        public double? flatRateAmount { get; set; }
        public String text { get; set; }
        public bool? onHold { get; set; }
        public String nonBillableHours { get; set; }
        public String activityCode { get; set; }

        public String clientNum { get; set; }
        public String matterNum { get; set; }
        public String abdb_uid { get; set; }
        public String masterMatterNum { get; set; }
    }
}
