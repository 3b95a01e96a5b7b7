/*
 * Contract for APX connection values (merchant, customer, machine and application ids, firm name,
 * token with its date, URL), plus an Initialize taking a SystemSetup.
 */
using System;
using APX_Service.Core.Models;

namespace APX_Service.Interfaces
{
    public interface IAuthentication
    {
        string MerchantId { get; set; }
        string CustomerId { get; set; }
        string FirmName { get; set; }
        string Token { get; set; }
        string MachineId { get; set; }
        string ApplicationId { get; set; }
        string Url { get; set; }
        DateTime TokenDate { get; set; }

        void Initialize(SystemSetup systemSetup);
    }
}
