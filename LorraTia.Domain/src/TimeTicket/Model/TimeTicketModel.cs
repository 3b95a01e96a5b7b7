/*
 * Represents a full time ticket: the editable values inherited from TimeTicketInsertUpdateModel,
 * plus the identifiers, invoice and billing status, transaction id and calculation timestamps that
 * this class adds. The two types convert in both directions through their copy constructors.
 */
using System;

namespace LorraTia.Domain.TimeTicket.Model
{
    public class TimeTicketModel : TimeTicketInsertUpdateModel
    {
        public TimeTicketModel() : base() { }

        /// <summary>
        /// Copies only the fifteen inherited values; uid stays 0 and the other added properties
        /// stay null, so a model built this way carries no ticket identity.
        /// </summary>
        public TimeTicketModel(TimeTicketInsertUpdateModel timeTicketInsertUpdateModel)
        {
            timeKeeper = timeTicketInsertUpdateModel.timeKeeper;
            date = timeTicketInsertUpdateModel.date;
            hours = timeTicketInsertUpdateModel.hours;
            type = timeTicketInsertUpdateModel.type;
            taskCode = timeTicketInsertUpdateModel.taskCode;
            taxStatus = timeTicketInsertUpdateModel.taxStatus;
            flatRateAmount = timeTicketInsertUpdateModel.flatRateAmount;
            text = timeTicketInsertUpdateModel.text;
            onHold = timeTicketInsertUpdateModel.onHold;
            nonBillableHours = timeTicketInsertUpdateModel.nonBillableHours;
            activityCode = timeTicketInsertUpdateModel.activityCode;
            clientNum = timeTicketInsertUpdateModel.clientNum;
            matterNum = timeTicketInsertUpdateModel.matterNum;
            abdb_uid = timeTicketInsertUpdateModel.abdb_uid;
            masterMatterNum = timeTicketInsertUpdateModel.masterMatterNum;
        }

        public Int64 uid { get; set; }
        public Int32? ticketNum { get; set; }
        public Int32? invoiceNum { get; set; }
        public String billingStatus { get; set; }
        public double? transID { get; set; }
        public DateTime? calcTimeStampLocal { get; set; }
        public DateTime? calcTimeStampUTC { get; set; }
    }
}
