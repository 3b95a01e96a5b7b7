using MailKit.Net.Smtp;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TelbeFen.Common
{
    /// <summary>
    /// COM-visible with a fixed GUID; changing it breaks existing COM registrations.
    /// </summary>
    [ComVisible(true)]
    [Guid("4745e546-3f26-400d-87a2-7dc317c9f841")]
    public class SmtpHelper : IStmpHelper
    {
        private bool _initialized;
        private string _host, _user, _pw;
        private int _port;
        private bool _authenticate;

        public SmtpHelper() { }

        /// <summary>
        /// Set up your email settings
        /// <para>Example: true for host: 'smtp.gmail.com' and port: '465'</para>
        /// </summary>
        /// <param name="host">The host name</param>
        /// <param name="port">The port number</param>
        /// <param name="user">User account</param>
        /// <param name="pw">User account password</param>
        /// <param name="authenticate">True if authentication is required</param>
        /// <param name="responseOut">Authentication response</param>
        /// <returns>True if everything is valid</returns>
        public bool Initialize(string host, int port, string user, string pw, bool authenticate, ref string responseOut)
        {
            try
            {
                // Throws before any field is set, so a failed call never half-applies new
                // settings.
                Validate(host, port, user, pw, authenticate);

                _host = host;
                _port = port;
                _user = user;
                _pw = pw;
                _authenticate = authenticate;
                // SendEmail refuses to run until this flag is set.
                _initialized = true;

                return true;
            }
            catch (Exception ex)
            {
                responseOut = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Send an email
        /// </summary>
        /// <param name="toEmail">Recipients. For multiple recipients, use ";" as separator.</param>
        /// <param name="fromName">The email sender's name</param>
        /// <param name="fromEmail">The email sender's email address</param>
        /// <param name="subject">The subject of the email</param>
        /// <param name="body">The message body of the email</param>
        /// <param name="isBodyHtml">True if the body is in HTML format</param>
        /// <param name="responseOut">Response result</param>
        /// <returns>True if the email was successfully sent</returns>
        public bool SendEmail(string toEmail, string fromName, string fromEmail, string subject, string body, bool isBodyHtml, ref string responseOut)
        {
            return SendEmail(toEmail, fromName, fromEmail, subject, body, isBodyHtml, ref responseOut, null);
        }

        /// <summary>
        /// Send an email with one attachment
        /// </summary>
        /// <param name="toEmail">Recipients. For multiple recipients, use ";" as separator.</param>
        /// <param name="fromName">The email sender's name</param>
        /// <param name="fromEmail">The email sender's email address</param>
        /// <param name="subject">The subject of the email</param>
        /// <param name="body">The message body of the email</param>
        /// <param name="isBodyHtml">True if the body is in HTML format</param>
        /// <param name="file">The absolute path to the file to attach</param>
        /// <param name="responseOut">Response result</param>
        /// <returns>True if the email was successfully sent</returns>
        public bool SendEmailWithAttachment(string toEmail, string fromName, string fromEmail, string subject, string body, bool isBodyHtml, string file, ref string responseOut)
        {
            return SendEmail(toEmail, fromName, fromEmail, subject, body, isBodyHtml, ref responseOut, new string[] { file });
        }

        /// <summary>
        /// Send an email with attachments
        /// </summary>
        /// <param name="toEmail">Recipients. For multiple recipients, use ";" as separator.</param>
        /// <param name="fromName">The email sender's name</param>
        /// <param name="fromEmail">The email sender's email address</param>
        /// <param name="subject">The subject of the email</param>
        /// <param name="body">The message body of the email</param>
        /// <param name="isBodyHtml">True if the body is in HTML format</param>
        /// <param name="files">Attachments</param>
        /// <param name="responseOut">Response result</param>
        /// <returns>True if the email was successfully sent</returns>
        public bool SendEmailWithAttachments(string toEmail, string fromName, string fromEmail, string subject, string body, bool isBodyHtml, string[] files, ref string responseOut)
        {
            return SendEmail(toEmail, fromName, fromEmail, subject, body, isBodyHtml, ref responseOut, files);
        }

        /// <summary>
        /// All failures, including a null toEmail or an unreadable attachment, are caught and
        /// reported through responseOut with a false return. Any inner exception message is
        /// appended after " : ".
        /// </summary>
        private bool SendEmail(string toEmail, string fromName, string fromEmail, string subject, string body, bool isBodyHtml, ref string responseOut, string[] files = null)
        {
            try
            {
                // Guards against sending with unset host and port.
                if (!_initialized)
                    throw new Exception("Before sending email, you must first call Initialize(...) with the appropriate values.");

                MimeMessage message = new MimeMessage();

                // set recipients
                SetMessageRecipients(message, toEmail);

                // set sender
                message.From.Add(new MailboxAddress(fromName, fromEmail));

                // set email subject
                message.Subject = subject == null ? "" : subject;

                // build email message with body and attachments
                BodyBuilder bodyBuilder = new BodyBuilder();
                if (isBodyHtml)
                    bodyBuilder.HtmlBody = body;
                else
                    bodyBuilder.TextBody = body;

                // Null entries and blank entries are skipped; other paths are read from disk when
                // added, so a missing file fails the send.
                if (files != null)
                {
                    foreach (string file in files)
                    {
                        if (!string.IsNullOrWhiteSpace(file))
                            bodyBuilder.Attachments.Add(file);
                    }
                }

                // set the email message body with attachments
                message.Body = bodyBuilder.ToMessageBody();

                // A new connection per message; nothing is pooled between calls.
                using (SmtpClient smtpClient = new SmtpClient())
                {
                    // connect to smtp servver
                    smtpClient.Connect(_host, _port, MailKit.Security.SecureSocketOptions.Auto);

                    // authenticate if it is required
                    if (_authenticate)
                        smtpClient.Authenticate(_user, _pw);

                    // send the email
                    smtpClient.Send(message);

                    // disconnect from server
                    smtpClient.Disconnect(true);
                }

                // set response output
                responseOut = "Email sent successfully.";

                // return true as result
                return true;
            }
            catch (Exception ex)
            {
                string innerException = ex.InnerException != null ? " : " + ex.InnerException.Message : "";
                responseOut = ex.Message + innerException;
                return false;
            }
        }

        private void SetMessageRecipients(MimeMessage message, string toEmail)
        {
            // Segments are used as-is, without trimming; "a@x;b@y" gives two recipients, and a
            // trailing ';' adds an empty entry.
            string[] recipients = toEmail.Split(';');

            InternetAddressList internetAddressList = new InternetAddressList();
            foreach (string recipient in recipients)
                internetAddressList.Add(new MailboxAddress("", recipient));

            message.To.AddRange(internetAddressList);
        }

        /// <summary>
        /// Only port 0 is rejected; negative or out-of-range ports pass here and fail on connect.
        /// User and password are checked only when authenticating.
        /// </summary>
        private void Validate(string host, int port, string user, string pw, bool authenticate)
        {
            if (String.IsNullOrEmpty(host))
                throw new Exception("Value is required for host.");

            if (port == 0)
                throw new Exception("Value is required for port.");

            if (authenticate)
            {
                if (String.IsNullOrEmpty(user))
                    throw new Exception("Value is required for user.");

                if (String.IsNullOrEmpty(pw))
                    throw new Exception("Value is required for password.");
            }
        }
    }
}
