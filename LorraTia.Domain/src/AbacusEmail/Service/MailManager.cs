/*
 * Sends mail over SMTP through a single, lazily created instance. Each send overload hands its
 * MailMessage to LaunchSmtp, which builds a new SmtpClient from the SendGridInfo host, port and
 * credentials on every call, sends, and then disposes the message. The string overloads build the
 * MailMessage themselves, using gridInfo.DefaultMailSender when the sender is null or empty, and
 * report failure as false plus an error text in the out parameter. The MailMessage overload and
 * the logo variants swallow exceptions and return only false. The logo variants first wrap the
 * body in an HTML frame, attached as an alternate view.
 */
using LorraTia.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace LorraTia.Domain.AbacusEmail.Service
{
    public class MailManager
    {
        /// <summary>
        /// Lock object for the double-checked creation in Instance.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// Volatile, so a thread that reads a non-null value outside the lock sees a fully
        /// constructed object.
        /// </summary>
        private static volatile MailManager instance;
        /// <summary>
        /// This is the default value of the sender parameter, so a caller that omits sender gets
        /// this constant; gridInfo.DefaultMailSender is used only when null or "" is passed
        /// explicitly.
        /// </summary>
        private const string DefaultMailSender = "noreply@mailsender.example";

        private MailManager()
        {
            Init();
        }

        public static MailManager Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from each constructing an instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new MailManager();
                    }
                }

                return instance;
            }
        }

        private void Init()
        {
        }

        /// <summary>
        /// To be used when just the backbone of the Mail attributes are needed.
        /// </summary>
        public bool SendMail(MailMessage msg, SendGridInfo gridInfo)
        {
            //Uses smtp exclusively
            try
            {
                // A null message is not sent, yet the method still returns true. Any exception
                // from sending returns false, and its details are discarded.
                if (msg != null)
                {
                    LaunchSmtp(msg, gridInfo);
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a message from the given parts and sends it.
        /// </summary>
        public bool SendMail(string subject, string body, string toAddress, bool isBodyHtml, SendGridInfo gridInfo, out string errMsg, string sender = MailManager.DefaultMailSender)
        {
            // Stays "Success" unless the catch block overwrites it.
            errMsg = "Success";
            try
            {
                if (sender == null || sender == "")
                {
                    sender = gridInfo.DefaultMailSender;
                }
                MailMessage msg = null;
                // MailMessage rejects a subject containing CR or LF, so each is turned into a
                // space; "Re:\r\nHi" becomes "Re:  Hi".
                subject = subject.Replace('\r', ' ').Replace('\n', ' ');
                msg = new MailMessage(sender, toAddress, subject, body);
                msg.IsBodyHtml = isBodyHtml;
                LaunchSmtp(msg, gridInfo);
                return true;
            }
            catch (Exception ex)
            {
                // Joins the outer and inner exception messages. With no inner exception, the text
                // ends in a trailing space.
                errMsg = "Failed to send the email. " + ex.Message + " " +
                    (ex.InnerException != null ? ex.InnerException.Message : "");
                return false;
            }
        }


        /// <summary>
        /// Builds a message with attachments from the given parts and sends it.
        /// </summary>
        public bool SendMail(string subject, string body, string toAddress, bool isBodyHtml, List<Attachment> attachments,
            SendGridInfo gridInfo, out string errMsg, string sender)
        {
            errMsg = "Success";
            try
            {
                if (sender == null || sender == "")
                {
                    sender = gridInfo.DefaultMailSender;
                }
                MailMessage msg = null;
                // Unlike the overload above, the subject keeps any line breaks here, so a subject
                // with CR or LF makes the constructor throw and the method return false.
                msg = new MailMessage(sender, toAddress, subject, body);
                msg.IsBodyHtml = isBodyHtml;
                // A null attachments list throws inside the try, so the method returns false. The
                // attachments are disposed together with the message after sending, so callers
                // cannot reuse them.
                foreach (Attachment attachment in attachments)
                {
                    msg.Attachments.Add(attachment);
                }

                LaunchSmtp(msg, gridInfo);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "Failed to send the email. " + ex.Message + " " +
                    (ex.InnerException != null ? ex.InnerException.Message : "");
                return false;
            }
        }


        /// <summary>
        /// Sends the email via SMTP using the provider and credentials in gridInfo, then disposes the message.
        /// </summary>
        private void LaunchSmtp(MailMessage message, SendGridInfo gridInfo)
        {
            var commonLib = new CommonLib();
            SmtpClient client = new SmtpClient(gridInfo.SmtpProvider, gridInfo.SmtpProviderPort);
            NetworkCredential netcreds = new NetworkCredential(gridInfo.MailUserId, gridInfo.MailUserPassword);
            // Turned off before the credentials are assigned, so the configured user id and
            // password are used rather than the process's default credentials.
            client.UseDefaultCredentials = false;
            client.Credentials = netcreds;
            client.Send(message);
            // Disposing a MailMessage also disposes its attachments and alternate views. This runs
            // only when Send returns normally.
            message.Dispose();

        }

        public bool SendMailWithAmicusCloudLogo(MailMessage msg, SendGridInfo sendGrid)
        {
            // Same as the overload below, with no linked resources.
            return SendMailWithAmicusCloudLogo(msg, sendGrid, null);
        }

        public bool SendMailWithAmicusCloudLogo(MailMessage msg, SendGridInfo sendGrid, List<LinkedResource> linkedResources)
        {
            try
            {
                // The original Body remains the main body; the framed HTML version is added as an
                // alternate view. A null msg throws here and yields false.
                msg.AlternateViews.Add(GetAmicusCloudLogoAlternativeHtmlView(msg.Body, linkedResources));
                return SendMail(msg, sendGrid);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public AlternateView GetAmicusCloudLogoAlternativeHtmlView(string emailHtmlBody, List<LinkedResource> linkedResources)
        {
            StringBuilder htmlString = new StringBuilder(string.Empty);
            htmlString.Append("<HTML><BODY style=\"font-family: arial, verdana, sans-serif;font-size:11pt\">");
            htmlString.Append("<div style=\"margin-top:0px;margin-bottom:0px;border: 1px solid;border-color:#DBE5F1\">");
            htmlString.Append("<div style=\"background-color:#DBE5F1;margin-top:0px\">");
            // The image is referenced by content id "amicusCloudLogo", so it shows only if a
            // LinkedResource with that ContentId is passed in linkedResources.
            htmlString.Append("<p style=\"margin-top:0px\" align=\"center\"><img src=\"cid:amicusCloudLogo\" alt=\"Amicus Online\" align=\"middle\"></img></p>");
            htmlString.Append("</div>");
            htmlString.Append("<p style=\"margin-left:6px;margin-right:6px\">");
            // The body is inserted verbatim, not encoded, so any markup in it is rendered as HTML.
            htmlString.Append(emailHtmlBody);
            htmlString.Append("</p>");
            // The footer text is given the same colour as its background.
            htmlString.Append("<div style=\"background-color:#DBE5F1;color:#DBE5F1;margin-bottom:0px\">");
            htmlString.Append("<p style=\"margin-bottom:0px\" align=\"center\">amicus</p>");
            htmlString.Append("</div>");
            htmlString.Append("</div>");

            htmlString.Append("</BODY></HTML>");

            string body = htmlString.ToString();
            // No encoding is given, so the library default applies.
            AlternateView view = AlternateView.CreateAlternateViewFromString(body, null, "text/html");

            // A null list is allowed and simply adds no resources.
            if (linkedResources != null)
            {
                foreach (LinkedResource resource in linkedResources)
                {
                    view.LinkedResources.Add(resource);
                }
            }

            return view;
        }
    }
}
