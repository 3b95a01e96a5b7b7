/*
 * Turns request models into mail and sends it through MailManager.Instance. The outcome is both
 * returned and recorded on the JSResponse as a success flag, plus a keyed error entry on failure.
 * Each method reads SMTP host, port, default sender and credentials from AppSettingsStore into a
 * new SendGridInfo on every call. The two portal methods pick the recipient as the attorney of the
 * matter, or of the contact when no matter uid is given, and look that attorney up as a user for
 * an email address. They then send a fixed-format plain-text message stamped with the current
 * company time.
 */
using LorraTia.Domain.AbacusEmail.Model;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.Common.Validate;
using LorraTia.Domain.Document.Model;
using LorraTia.Domain.Document.Service;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.Contact.Model;

namespace LorraTia.Domain.AbacusEmail.Service
{
    public interface IManageAbacusEmails
    {
        bool SendAbacusEmail(UserViewModel uvm, AbacusEmailModel email, JSResponse<AbacusEmailModel> jsr);
        bool SendAbacusEmailwEncryptedItems(UserViewModel uvm, AbacusEmailModelwEncryptedItems email, JSResponse<AbacusEmailModel> jsr);
        bool SendAbacusAfterSaveNotificationEmail(UserViewModel uvm, AbacusAfterSaveNotificationEmailModel email, JSResponse<AbacusAfterSaveNotificationEmailModel> jsr);
        bool SendAbacusAfterMalwareCheckEmail(UserViewModel uvm, AbacusAfterSaveNotificationEmailModel email, JSResponse<AbacusAfterSaveNotificationEmailModel> jsr);
    }

    public class ManageAbacusEmails : IManageAbacusEmails
    {
        IManageUsers manageUsers = new ManageUsers();
        /// <summary>
        /// Shared settings singleton; the "sg_*" keys supply the SMTP settings.
        /// </summary>
        AppSettingsStore store = AppSettingsStore.Instance;

        public bool SendAbacusEmail(UserViewModel uvm, AbacusEmailModel email, JSResponse<AbacusEmailModel> jsr)
        {
            // Convert.ToInt32 turns a missing (null) port setting into 0 and throws
            // FormatException on non-numeric text. That throw happens outside MailManager's try,
            // so it reaches the caller.
            SendGridInfo sendGrid = new SendGridInfo(store.GetSetting("sg_sp"), Convert.ToInt32(store.GetSetting("sg_spp")), store.GetSetting("sg_dms"),
                store.GetSetting("sg_muid"), store.GetSetting("sg_mup"));
            string errMsg = "";
            // emailFrom is passed as the sender; if it is null or empty, MailManager falls back to
            // the configured default sender.
            bool sentEmail = MailManager.Instance.SendMail(email.emailSubject, email.emailBody, email.emailTo, email.isHTML, sendGrid, out errMsg, email.emailFrom);
            if (!sentEmail)
            {
                jsr.success = false;
                jsr.error.Add("Email Send Error", new List<string>() { "Failed to send email. " + errMsg });
                return false;
            }
            jsr.success = true;
            return true;
        }


        public bool SendAbacusEmailwEncryptedItems(UserViewModel uvm, AbacusEmailModelwEncryptedItems email, JSResponse<AbacusEmailModel> jsr)
        {
            SendGridInfo sendGrid = new SendGridInfo(store.GetSetting("sg_sp"), Convert.ToInt32(store.GetSetting("sg_spp")), store.GetSetting("sg_dms"),
             store.GetSetting("sg_muid"), store.GetSetting("sg_mup"));
            string errMsg = "";
            // x is the placeholder index, advanced once per item so it matches each item's
            // position in the list.
            int x = 0;
            foreach (string e in email.encryptedItems) { 
                // Replace changes every occurrence of "[x]", not just the first. For example, the
                // body "id=[0]&k=[1]" with two items gets each item, padded by AddBlankSpaces and
                // URL-encoded, in place of its placeholder. Placeholders with no matching item
                // stay literal. A null encryptedItems list throws before anything is sent.
                email.emailBody = email.emailBody.Replace(string.Format("[{0}]", x), System.Web.HttpUtility.UrlEncode(e.AddBlankSpaces()));
                x++;
            }

            //add a timestamp as blank space, its not used but will prevent the postfix partial encryption from happening
            email.emailBody = email.emailBody + ";ts=" +System.Web.HttpUtility.UrlEncode(DateTime.UtcNow.ToString("s").AddBlankSpaces());
            // The body therefore always ends in ";ts=<encoded time>/".
            email.emailBody += "/";
            bool sentEmail = MailManager.Instance.SendMail(email.emailSubject, email.emailBody, email.emailTo, email.isHTML, sendGrid, out errMsg,email.emailFrom);
            if (!sentEmail)
            {
                jsr.success = false;
                jsr.error.Add("Email Send Error", new List<string>() { "Failed to send email. " + errMsg });
                return false;
            }
            jsr.success = true;
            return true;
        }

        public bool SendAbacusAfterSaveNotificationEmail(UserViewModel uvm, AbacusAfterSaveNotificationEmailModel emaildata, JSResponse<AbacusAfterSaveNotificationEmailModel> jsr)
        {
            IManageUsers um = new ManageUsers();
            string emailTo = "", senderName = "", domain = "";
            // Current time shifted by the company's DB-to-UTC offset, then formatted as a
            // three-letter month, two-digit day, year and 12-hour time with AM/PM.
            string curUTC4 = LorraTia.Common.DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            DateTime ts = curUTC4.ConvertCurrentTimestampToDate(1);
            string tsString = ts.ToString("MMM dd, yyyy 'at' hh:mm tt");
           
            // With no matter uid, the contact is looked up instead. Its full name becomes
            // senderName only when the contact has an attorney. A null contact throws here,
            // uncaught.
            if (string.IsNullOrWhiteSpace(emaildata.matterUid))
            {
                IManageContacts cm = new ManageContacts();
                var contact = cm.GetContactByUid(uvm, emaildata.contactUid);
                if (!string.IsNullOrWhiteSpace(contact.attorney))
                {
                    var us = um.GetUserByAppOperator(uvm, contact.attorney, true);
                    // An unknown attorney gives a null user and so a null emailTo, which the check
                    // below treats as no address.
                    emailTo = us?.email;
                    senderName = contact.calcFirstNameLastName;
                }
            }
            else
            {
                // The matter path leaves senderName empty, so emaildata.senderName is used below.
                IManageMatters mm = new ManageMatters();
                var matter = mm.GetMatterByUID(uvm, emaildata.matterUid);
                if (!string.IsNullOrWhiteSpace(matter.attorney))
                {
                    var us=  um.GetUserByAppOperator(uvm, matter.attorney, true);
                    emailTo = us?.email;
                }
            }
            
            // Null or empty means there is no attorney or no email on that user; this is reported
            // under "Email Address Error" without trying to send.
            if (emailTo != "" && emailTo !=null)
            {
                SendGridInfo sendGrid = new SendGridInfo(store.GetSetting("sg_sp"), Convert.ToInt32(store.GetSetting("sg_spp")), store.GetSetting("sg_dms"),
                 store.GetSetting("sg_muid"), store.GetSetting("sg_mup"));
                senderName = string.IsNullOrWhiteSpace(senderName)? emaildata.senderName: senderName;
                // Only "LawNote" is renamed, to "Note". Others appear verbatim, e.g. "Document"
                // gives "... added a Document in the client portal on ...".
                domain = emaildata.domain == "LawNote" ? "Note" : emaildata.domain;
                AbacusEmailModel email = new AbacusEmailModel();
                email.emailSubject = "Portal Activity from " + senderName;
                email.emailBody = senderName + " added a " + domain + " in the client portal on " + tsString + ".";
               
                // A fixed from address is used, so the configured default sender does not apply
                // here.
                email.emailFrom = "noreply@notify.example";
                email.emailTo = emailTo;
                string errMsg = "";
                // isHTML was never set, so it is false and the body goes out as plain text.
                bool sentEmail = MailManager.Instance.SendMail(email.emailSubject, email.emailBody, email.emailTo, email.isHTML, sendGrid, out errMsg, email.emailFrom);
                if (sentEmail)
                {
                    jsr.success = true;
                    return true;
                }
                else
                {
                    jsr.success = false;
                    jsr.error.Add("Email Send Error", new List<string>() { "Failed to send confirmation email. " + errMsg });
                    return false;
                }
            }
            else
            {
                jsr.success = false;
                jsr.error.Add("Email Address Error", new List<string>() { "Failed to send confirmation email. No attorney email address found. " });
                return false;
            }
        }

        public bool SendAbacusAfterMalwareCheckEmail(UserViewModel uvm, AbacusAfterSaveNotificationEmailModel emaildata, JSResponse<AbacusAfterSaveNotificationEmailModel> jsr)
        {
            IManageUsers um = new ManageUsers();
            string emailTo = "", senderName = "", domain = "";
            string curUTC4 = LorraTia.Common.DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            DateTime ts = curUTC4.ConvertCurrentTimestampToDate(1);
            string tsString = ts.ToString("MMM dd, yyyy 'at' hh:mm tt");
            // Both stay null unless loaded below, so the matching detail lines are appended only
            // when available.
            MatterModel matter = null;
            DocumentModel doc = null;
            if (string.IsNullOrWhiteSpace(emaildata.matterUid))
            {
                IManageContacts cm = new ManageContacts();
                var contact = cm.GetContactByUid(uvm, emaildata.contactUid);
                if (!string.IsNullOrWhiteSpace(contact.attorney))
                {
                    var us = um.GetUserByAppOperator(uvm, contact.attorney, true);
                    emailTo = us?.email;
                    senderName = contact.calcFirstNameLastName;
                }
            }
            else
            {
                IManageMatters mm = new ManageMatters();
                matter = mm.GetMatterByUID(uvm, emaildata.matterUid);
                if (!string.IsNullOrWhiteSpace(matter.attorney))
                {
                    var us = um.GetUserByAppOperator(uvm, matter.attorney, true);
                    emailTo = us?.email;
                }
            }
            // The document is loaded only when the domain is exactly "Document", even if no
            // recipient is later found.
            if (emaildata.domain == "Document")
            {
                IManageDocuments dm = new ManageDocuments();
                doc = dm.GetDocumentByUid(uvm, emaildata.domainUid);
            }
            
            if (emailTo != "" && emailTo != null)
            {
                SendGridInfo sendGrid = new SendGridInfo(store.GetSetting("sg_sp"), Convert.ToInt32(store.GetSetting("sg_spp")), store.GetSetting("sg_dms"),
                 store.GetSetting("sg_muid"), store.GetSetting("sg_mup"));
                senderName = string.IsNullOrWhiteSpace(senderName) ? emaildata.senderName : senderName;
                domain = emaildata.domain == "LawNote" ? "Note" : emaildata.domain;
                AbacusEmailModel email = new AbacusEmailModel();
                email.emailSubject = "Client Portal Malware Alert";
                email.emailBody = senderName + " attempted to download a " + domain + " in the client portal on " + tsString + ".  The document failed the malware check and so was not transmitted, the customer was only informed that transmission failed.  Please clean the file and contact your customer. ";
                // The body is plain text, so "\r\n" starts each appended detail on a new line.
                if (matter != null)
                    email.emailBody += "\r\nCase Number: " + matter.caseNum + "; Matter: " + matter.matter + "; ";
                if (doc != null)
                    email.emailBody += "\r\nDocument: " + doc.docName;
                email.emailFrom = "noreply@notify.example";
                email.emailTo = emailTo;
                string errMsg = "";
                bool sentEmail = MailManager.Instance.SendMail(email.emailSubject, email.emailBody, email.emailTo, email.isHTML, sendGrid, out errMsg, email.emailFrom);
                if (sentEmail)
                {
                    jsr.success = true;
                    return true;
                }
                else
                {
                    jsr.success = false;
                    jsr.error.Add("Email Send Error", new List<string>() { "Failed to send confirmation email. " + errMsg });
                    return false;
                }
            }
            else
            {
                jsr.success = false;
                jsr.error.Add("Email Address Error", new List<string>() { "Failed to send confirmation email. No attorney email address found. " });
                return false;
            }
        }
    }
}
