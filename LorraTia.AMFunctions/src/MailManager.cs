/*
 * Sends email over SMTP through one shared MailManager instance, using host, port and login from a
 * SendGridInfo. Each SendMail overload builds or accepts a MailMessage and hands it to LaunchSmtp,
 * which opens a new SmtpClient, sends, then disposes the message. Failures come back as false
 * rather than as exceptions, and the string overloads add a reason in errMsg. A separate method
 * wraps an HTML body in a bordered frame with a logo header for use as an alternate view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Net.Mime;
using System.Net;
using System.Security.Cryptography;

namespace LorraTia.AMFunctions
{
    public class MailManager
    {
        #region "Singleton Template Implementation"

        /// <summary>
        /// volatile makes a fully constructed instance visible to threads that read it outside the
        /// lock.
        /// </summary>
        private static volatile MailManager instance;
        private static object syncRoot = new Object();

        private MailManager()
        {
            Init();
        }

        public static MailManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // It is checked again inside the lock because two threads can both pass
                        // the first check; without this each would create its own instance.
                        if (instance == null)
                            instance = new MailManager();
                    }
                }
                return instance;
            }
        }

        #endregion

        private void Init()
        {

        }

        public void SetCredentials(string mailUserId, string mailUserPassword)
        {
        }

        /// <summary>
        /// A null msg skips sending yet still returns true. Any exception from sending is swallowed
        /// and reported only as false.
        /// </summary>
        public bool SendMail(MailMessage msg, SendGridInfo gridInfo)
        {
            try
            {
                //send mail
                if (msg != null)
                    LaunchSmtp(msg, gridInfo);
                return true;
            }
            catch (Exception)
            {                
                return false;
            }
        }

        public bool SendMail(string subject, string body, string toAddress, bool isBodyHtml,  SendGridInfo gridInfo, out string errMsg, string sender)
        {
            errMsg = "Success";

            try
            {
                if (sender == null || sender == "")    // If sender was not passed-in or passed in as null 
                {
                    sender = gridInfo.DefaultMailSender;
                }

                MailMessage msg = null;

                //  Email will not be sent if subject contains new line and carriage return
                subject = subject.Replace('\r', ' ');
                // Each break character becomes one space, so "Hi\r\nThere" turns into "Hi  There"
                // with two spaces.
                subject = subject.Replace('\n', ' ');
                msg = new MailMessage(sender, toAddress, subject, body);
                msg.IsBodyHtml = isBodyHtml;

                LaunchSmtp(msg, gridInfo);
                return true;
            }
            catch (Exception ex)
            {
                // errMsg was preset to "Success" and is replaced only here. When there is no inner
                // exception, the text ends in a trailing space.
                errMsg = "Failed to send the email. " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : "");
                return false;
            }
        }

        public bool SendMail(string subject, string body, string toAddress, bool isBodyHtml, List<Attachment> attachments, SendGridInfo gridInfo, out string errMsg, string sender)
        {
            errMsg = "Success";

            try
            {
                if (sender == null || sender == "")    // If sender was not passed-in or passed in as null 
                {
                    sender = gridInfo.DefaultMailSender;

                }

                MailMessage msg = null;

                //  Email will not be sent if subject contains new line and carriage return
                subject = subject.Replace('\r', ' ');
                subject = subject.Replace('\n', ' ');
                msg = new MailMessage(sender, toAddress, subject, body);

                msg.IsBodyHtml = isBodyHtml;

                // A null attachments list throws inside the try and is reported as a failed send.
                // The added attachments are disposed along with the message in LaunchSmtp.
                foreach (Attachment attach in attachments)
                {
                    msg.Attachments.Add(attach);
                }

                LaunchSmtp(msg, gridInfo);
                return true;
            }
            catch (Exception ex)
            {                
                errMsg = "Failed to send the email. " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : "");
                return false;
            }
        }

        private void LaunchSmtp(MailMessage message, SendGridInfo gridInfo)        
        {
            CommonLib cLib = new CommonLib();
            // A new client is built for each message, with host, port and login read from gridInfo
            // on every call.
            SmtpClient smtpClient = new SmtpClient(gridInfo.SmtpProvider, gridInfo.SmtpProviderPort);
            NetworkCredential credentials = new NetworkCredential(gridInfo.MailUserId, gridInfo.MailUserPassword);
            smtpClient.UseDefaultCredentials = false;

            smtpClient.Credentials = credentials;
            smtpClient.Send(message);

            // Disposal follows a successful Send, so callers must not reuse the message or its
            // attachments after a SendMail call.
            message.Dispose();
        }

        public AlternateView GetAmicusCloudLogoAlternativeHtmlView(string emailHtmlBody, List<LinkedResource> linkedResources)
        {            
            StringBuilder sb = new StringBuilder(String.Empty);
            sb.Append("<HTML><BODY style=\"font-family: arial, verdana, sans-serif;font-size:11pt\">");
            sb.Append("<div style=\"margin-top:0px;margin-bottom:0px;border: 1px solid;border-color:#DBE5F1\">");
            sb.Append("<div style=\"background-color:#DBE5F1;margin-top:0px\">");
            sb.Append("<p style=\"margin-top:0px\" align=\"center\"><img src=\"cid:amicusCloudLogo\" alt=\"Amicus Online\" align=\"middle\"></img></p>");
            sb.Append("</div>");
            sb.Append("<p style=\"margin-left:6px;margin-right:6px\">");
            // emailHtmlBody is appended as raw markup inside the paragraph, so it must already be
            // valid HTML.
            sb.Append(emailHtmlBody);
            sb.Append("</p>");
            sb.Append("<div style=\"background-color:#DBE5F1;color:#DBE5F1;margin-bottom:0px\">");
            sb.Append("<p style=\"margin-bottom:0px\" align=\"center\">amicus</p>");
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("</BODY></HTML>");


            string htmlBody = sb.ToString();
            // The logo img points to a cid. A LinkedResource carrying that ContentId must be in
            // linkedResources for the image to show.
            AlternateView alternateView = AlternateView.CreateAlternateViewFromString(htmlBody, null,  MediaTypeNames.Text.Html);

            // A null list yields a view with no linked resources, so the logo image will not
            // resolve.
            if (linkedResources != null)
            {
                foreach (LinkedResource lr in linkedResources)
                {
                    alternateView.LinkedResources.Add(lr);
                }
            }

            return alternateView;
        }
    }
}
