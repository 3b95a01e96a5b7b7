/*
 * Carries out invoice, card and payment work for one client against the user's own database. Every
 * method builds a fresh AMClass from five app settings, then points it at the connection string
 * resolved from the user view model and at the company's schema. Both setters run before any
 * lookup or charge. ProcessPayment and GetSurcharge share the same invoice-totalling loop, and
 * each picks its card path from the provider on the client record. Success and error text reach
 * callers through the JSResponse argument as well as through the returned bool.
 */
using LorraTia.AMFunctions;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.QueryRestriction.Model;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;

namespace LorraTia.Domain.MatterBillingActivity.Service {
   public class ManageMatterInvoice  : IManageMatterInvoice {

        /// <summary>
        /// Resolves connection details for the user; each method asks it again, so every call
        /// follows the user view model it is given.
        /// </summary>
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        /// <summary>
        /// Shared settings instance that supplies the five values passed to SendGridInfo each time
        /// an AMClass is constructed.
        /// </summary>
        AppSettingsStore store = AppSettingsStore.Instance;


        public List<MatterWithBalance> GetMatterWithBalance(UserViewModel uvm, string ClientNum) {

            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            string strErrMsg = "";
            // Convert.ToInt32 on the second setting throws FormatException when it holds
            // non-numeric text, and that happens before any database work starts.
            AMClass utils = new AMClass( new SendGridInfo(store.GetSetting("sg_sp"), Convert.ToInt32(store.GetSetting("sg_spp")), store.GetSetting("sg_dms"), store.GetSetting("sg_muid"), store.GetSetting("sg_mup")));
            utils.SetConnString(connectionInfo.connectionString);
            utils.SetConnSchemaString(uvm.userCompany.dbschema);

            // get the matters with balance
            List<MatterWithBalance> matterBalanceList = utils.GetMattersWithBalance(ClientNum, out strErrMsg);

            // The error message out parameter is dropped here, so callers only get the list that
            // AMClass returned.
            return matterBalanceList;
        }

        public InvoiceByMatter GetInvoiceByMatter(UserViewModel uvm, string ClientNum) {

            // get invoices for the client
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            string strErrMsg = "";
            AMClass utils = new AMClass(new SendGridInfo(store.GetSetting("sg_sp"), Convert.ToInt32(store.GetSetting("sg_spp")), store.GetSetting("sg_dms"), store.GetSetting("sg_muid"), store.GetSetting("sg_mup")));

            Logger log = Logger.Instance;
            // With the flag fixed to true, both debug entries are always written, and the company
            // ID goes in the username slot.
            var loggingOn = true;
            if (loggingOn)
                log.Log(new LogValue {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = LogLevel.DEBUG,
                    message = "Call to ManageMatterInvoice.GetInvoiceByMatter",
                    username = uvm.userCompany.companyID
                });
            if (loggingOn)
                log.Log(new LogValue {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = LogLevel.DEBUG,
                    message = "Call to ManageMatterInvoice.GetInvoiceByMatter schema: " + uvm.userCompany.dbschema,
                    username = uvm.userCompany.companyID
                });
            utils.SetConnString(connectionInfo.connectionString);
            utils.SetConnSchemaString(uvm.userCompany.dbschema);

            // The error message comes back as an out parameter but is not examined, so callers only see what the
            // returned object carries.
            return utils.GetInvoiceByMatter( ClientNum, out strErrMsg);
        }

        /// <summary>
        /// Refreshes the APX token using the database connection of the current user.
        /// </summary>
        /// <param name="uvm"></param>
        /// <returns></returns>
        public string GetNewToken(UserViewModel uvm) {

            AMClass utils = new AMClass(new SendGridInfo(store.GetSetting("sg_sp"), Convert.ToInt32(store.GetSetting("sg_spp")), store.GetSetting("sg_dms"), store.GetSetting("sg_muid"), store.GetSetting("sg_mup")));

            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            utils.SetConnString(connectionInfo.connectionString);
            utils.SetConnSchemaString(uvm.userCompany.dbschema);
            string token = utils.RefreshAPXToken(false);

            // Only an empty string counts as failure here, and the exception carries a fixed
            // message with no detail from AMClass.
            if (token == "") {
                throw new Exception("Error Refreshing APX token.  ");
            }

            return token;

        }

        public bool AddCreditCard(UserViewModel uvm, CCInfo cc, JSResponse<string> jsr) {

            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            String ccToken = "";

            AMClass utils = new AMClass(new SendGridInfo(store.GetSetting("sg_sp"), Convert.ToInt32(store.GetSetting("sg_spp")), store.GetSetting("sg_dms"), store.GetSetting("sg_muid"), store.GetSetting("sg_mup")));
            
            utils.SetConnString(connectionInfo.connectionString);
            utils.SetConnSchemaString(uvm.userCompany.dbschema);
            // The one out value has two uses. On success it is the card token placed in jsr.model;
            // on failure it becomes the message text in the error list.
            bool results = utils.AddCreditCard(cc, out ccToken);
            jsr.success = results;

            if (results) {
                jsr.model = ccToken;
            } else {
                jsr.error.Add("Add Credit Card Error", new List<string>() { ccToken });
            }

            return results;
        }
        /// <summary>
        /// Totals the requested payment over all invoices, charges the card through the client's
        /// provider, then records the payment. A charge failure returns false at once and records
        /// nothing. A recording failure still returns true because the charge went through.
        /// </summary>
        public bool ProcessPayment(UserViewModel uvm, MatterPaymentModel matterPaymentModel, JSResponse<string> jsr) {
            // apply the cardToken to the selected matterNumber to the total of the invoices
            // after successful payment insert the client payment for abacus processing.

            decimal tempPaymentTotal = 0;
            string strReceiptNumber = null;
            string strErrMsg = null;
            string strPaymentError = null;
            string strInsertError = null;
            string strClientInfoErrMsg;

            SendGridInfo sg_info = new SendGridInfo(store.GetSetting("sg_sp"), Convert.ToInt32(store.GetSetting("sg_spp")), store.GetSetting("sg_dms"), store.GetSetting("sg_muid"), store.GetSetting("sg_mup"));
            AMClass utils = new AMClass(sg_info);
            DateTime payDate = System.DateTime.Today;

            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            utils.SetConnString(connectionInfo.connectionString);
            utils.SetConnSchemaString(uvm.userCompany.dbschema);

            tempPaymentTotal = 0; // initialize the total aggregate of all the selected invoices to zero

            // build an invoice array for paying
            List<LorraTia.AMFunctions.Invoice> invoiceList = new List<LorraTia.AMFunctions.Invoice>();
            foreach (LorraTia.Domain.Matter.Model.Invoice inv in matterPaymentModel.invoicesForMatter.invoices) {
                // The placeholder invoice numbered -1 still adds its pymtAmount to the total, even
                // though it is left out of the invoice list. For example, invoices paying 100 and
                // 50 plus a placeholder of 20 give a charge of 170.
                tempPaymentTotal += inv.pymtAmount;

                if (inv.invoiceNumber != -1) { // skip the placeholder invoice -1
                    invoiceList.Add(new LorraTia.AMFunctions.Invoice(inv.invoiceNumber, inv.invoiceDate, inv.invoiceAmount, inv.invoicePaidAmount, inv.invoiceBalance, inv.pymtAmount));
                }
            }

            AbacusClient aClient = utils.GetAbacusClientInfo(out strClientInfoErrMsg);
            var successfulCCPayment = false;
            // This is an exact, case-sensitive match, so any other provider value, including null,
            // takes the APXN branch.
            var usingAPXProvider = aClient.APXProvider == "APX";
            double transferSurcharge = 0;
            double annualPaymentTotal = 0;
            if (usingAPXProvider) {
                // APX is charged in hundredths as an int, so 125.50 becomes 12550. decimal.ToInt32
                // truncates any extra fraction, so 10.005 becomes 1000, and totals above
                // int.MaxValue / 100 throw OverflowException.
                decimal amt_to_charge = tempPaymentTotal * 100;
                int amt_to_charge_spc = decimal.ToInt32(amt_to_charge);

                successfulCCPayment = utils.ProcessCCPayment(uvm.userCompany.companyID, matterPaymentModel.clientNumber,
                                                   matterPaymentModel.invoicesForMatter.matterNumber, matterPaymentModel.cardId,
                                                   amt_to_charge_spc, invoiceList, out strErrMsg, out strReceiptNumber, out strPaymentError);
                if (!successfulCCPayment) {
                    // Only the provider's payment error text goes into the response; strErrMsg is
                    // not copied.
                    jsr.error.Add("Add Payment Error during APX transaction", new List<string>() { strPaymentError });
                    jsr.success = successfulCCPayment;
                    return successfulCCPayment;
                }
            }
            else {
                double amt_to_charge = Convert.ToDouble(tempPaymentTotal);

                // APXN takes the amount as a double in currency units and hands back the surcharge
                // and an annual total as out parameters; only the annual total is carried into the recorded
                // payment.
                successfulCCPayment = utils.ProcessCCPaymentAPXN(uvm.userCompany.companyID, matterPaymentModel.clientNumber,
                                                   matterPaymentModel.invoicesForMatter.matterNumber, matterPaymentModel.cardId,
                                                   amt_to_charge, invoiceList, matterPaymentModel.invoicesForMatter.matter,
                                                   matterPaymentModel.invoicesForMatter.transferSurcharge,
                                                   out strErrMsg, out strReceiptNumber, out strPaymentError, out transferSurcharge, out annualPaymentTotal);
                
                if (!successfulCCPayment) {
                    jsr.error.Add("Add Payment Error during APXN transaction", new List<string>() { strPaymentError });
                    jsr.success = successfulCCPayment;
                    return successfulCCPayment;
                }
            }

            if (successfulCCPayment) {
                // The recorded payment uses the full total, including any placeholder amount, plus
                // the receipt number from the charge and the date taken before the charge. It also
                // carries the annual total, which stays 0 on the APX path.
                ClientPayment clientPayment = new ClientPayment(matterPaymentModel.clientNumber, matterPaymentModel.invoicesForMatter.matterNumber, payDate, tempPaymentTotal,
                strReceiptNumber, invoiceList, connectionInfo.connectionString, matterPaymentModel.billingEmailAddress, sg_info, uvm.userCompany.dbschema, annualPaymentTotal);

                // A failed insert sets jsr.success to false while the method still returns true.
                // Callers must read both values to tell a recorded payment from one that was
                // charged but not recorded.
                var inserted = clientPayment.Insert(out strInsertError);
                if (!inserted) {
                    // Add to error list
                    jsr.success = inserted;
                    jsr.error.Add("Add Payment Error during ZalsaLix update", new List<string>() { strInsertError });
                }
                return successfulCCPayment; // returns true even if the abacus insert or email fails because the payment succeeded
            }
            return false;

        }

        /// <summary>
        /// Asks the APXN provider what surcharge applies to the same invoice total that
        /// ProcessPayment would charge, without charging anything; on success the surcharge is
        /// placed in jsr.model.
        /// </summary>
        public bool GetSurcharge(UserViewModel uvm, MatterPaymentModel matterPaymentModel, JSResponse<double> jsr) {
            string strErrMsg = null;
            string strClientInfoErrMsg;

            SendGridInfo sg_info = new SendGridInfo(store.GetSetting("sg_sp"), Convert.ToInt32(store.GetSetting("sg_spp")), store.GetSetting("sg_dms"), store.GetSetting("sg_muid"), store.GetSetting("sg_mup"));
            AMClass utils = new AMClass(sg_info);

            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            utils.SetConnString(connectionInfo.connectionString);
            utils.SetConnSchemaString(uvm.userCompany.dbschema);


            decimal tempPaymentTotal = 0;


            // build an invoice array for paying
            List<LorraTia.AMFunctions.Invoice> invoiceList = new List<LorraTia.AMFunctions.Invoice>();
            foreach (LorraTia.Domain.Matter.Model.Invoice inv in matterPaymentModel.invoicesForMatter.invoices) {
                // Totals the same way as ProcessPayment, so the placeholder invoice's amount
                // counts here too.
                tempPaymentTotal += inv.pymtAmount;

                if (inv.invoiceNumber != -1) { // skip the placeholder invoice -1
                    invoiceList.Add(new LorraTia.AMFunctions.Invoice(inv.invoiceNumber, inv.invoiceDate, inv.invoiceAmount, inv.invoicePaidAmount, inv.invoiceBalance, inv.pymtAmount));
                }
            }

            AbacusClient aClient = utils.GetAbacusClientInfo(out strClientInfoErrMsg);
            var successfulCCPayment = false;
            // APX clients get a failed response with an explanatory message, and the provider is
            // never called.
            var usingAPXProvider = aClient.APXProvider == "APX";
            double transferSurcharge = 0;
            if (usingAPXProvider) {
                jsr.error.Add("Get Surcharge Error", new List<string>() { "APX Provider does not support surcharge, only APXN does." });
                jsr.success = false;
                return false;
            }
            else {
                double amt_to_charge = Convert.ToDouble(tempPaymentTotal);

                successfulCCPayment = utils.GetSurcharge(uvm.userCompany.companyID, matterPaymentModel.clientNumber,
                                                   matterPaymentModel.invoicesForMatter.matterNumber, matterPaymentModel.cardId,
                                                   amt_to_charge, matterPaymentModel.invoicesForMatter.transferSurcharge,
                                                   out strErrMsg, out transferSurcharge);

                if (!successfulCCPayment) {
                    jsr.error.Add("Get Surcharge Error during APXN transaction", new List<string>() { strErrMsg });
                    jsr.success = successfulCCPayment;
                    return successfulCCPayment;
                }
                else {
                    jsr.success = successfulCCPayment;
                    // The model is set only on success; on failure jsr.model keeps whatever the
                    // caller put there.
                    jsr.model = transferSurcharge;
                    return successfulCCPayment;
                }
                
            }

        }

    }
}
