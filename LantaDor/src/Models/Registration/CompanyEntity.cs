/*
 * Groups a company's approval flag and agreement link with its accounts; Accounts stays null until
 * it is assigned.
 */
using System.Collections.Generic;

namespace LantaDor.Models.Registration
{
    public class CompanyEntity
    {
        public bool Approved { get; set; }
        public string AgreementUrl { get; set; }
        public List<Account> Accounts { get; set; }
    }
}
