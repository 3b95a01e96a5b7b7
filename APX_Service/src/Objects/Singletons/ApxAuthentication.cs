/*
 * Holds merchant ids, account numbers, a token and connection settings as plain mutable properties
 * with no logic of their own. Other classes read them; RecurringPaymentRepository, for one,
 * compares MerchantId with a schedule's merchant profile to choose the booking.
 */
using APX_Service.DAL.Interfaces;
using LantaDor.Core;
using APX_Service.Core.Models;
using System;

namespace APX_Service.Objects.Singletons
{
    public class ApxAuthentication
    {
        public string CustomerId { get; set; }
        public string FirmName { get; set; }
        public int MerchantId { get; set; }
        public int MerchantTrustId { get; set; }
        public int OperatingAccountNumber { get; set; }
        public int TrustAccountNumber { get; set; }
        public string Token { get; set; }
        public string MachineId { get; set; }
        public string ApplicationId { get; set; }
        public string ApxUrl { get; set; }
    }
}
