/*
 * Pairs a time ticket with extra billing settings (timekeeper rate, activity-code rate and hours,
 * flags); the constructor creates both parts so neither starts null, and the timekeeper rate
 * starts at zero.
 */
using System;

namespace LorraTia.Domain.TimeTicket.Model
{
    public class TimeTicketViewModel
    {

        public TimeTicketModel timeTicket;
        public ExtraFields extraFields;

        public TimeTicketViewModel()
        {
            timeTicket = new TimeTicketModel();
            extraFields = new ExtraFields();
            extraFields.timeKeeperRate = 0.00m;
        }
    }

    public class ExtraFields
    {
        public decimal timeKeeperRate { get; set; }
        public Boolean?  forceActivityCodes { get; set; }
        public string activityCodeRateType { get; set; }
        public Double? activityCodeRate { get; set; }
        public Double? activityCodeHours { get; set; }
        public Boolean? taskBasedBilling { get; set; }

        public ExtraFields(){

        }

    }

}
