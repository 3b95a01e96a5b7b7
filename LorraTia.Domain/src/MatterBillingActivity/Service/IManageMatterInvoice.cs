/*
 * Declares client-number lookups for matters with balances and for invoices. It also declares
 * card, token, payment and surcharge calls, most of which take a JSResponse.
 */
using LorraTia.AMFunctions;
using LorraTia.Common.Models;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.MatterBillingActivity.Service
{
    public interface IManageMatterInvoice
    {
        List<MatterWithBalance> GetMatterWithBalance(UserViewModel uvm, string ClientNum);
        LorraTia.AMFunctions.InvoiceByMatter GetInvoiceByMatter(UserViewModel uvm, string ClientNum);

        bool AddCreditCard(UserViewModel uvm, CCInfo cc, JSResponse<string> jsr);

        bool ProcessPayment(UserViewModel uvm, MatterPaymentModel matterPaymentModel, JSResponse<string> jsr);

        string GetNewToken(UserViewModel uvm);

        /// <summary>
        /// The bool return cannot carry an amount, and the JSResponse&lt;double&gt; is the only
        /// double-typed slot in this signature.
        /// </summary>
        bool GetSurcharge(UserViewModel uvm, MatterPaymentModel matterPaymentModel, JSResponse<double> jsr);
    }
}
