/*
 * A [Serializable] copy of a MailMessage built from strings and lists, so it can be persisted and
 * later turned back into a MailMessage. It carries the addresses, subject, body, priority, HTML
 * flag and a send delay. Dehydrate copies from a MailMessage and Rehydrate builds a new one;
 * attachments, headers and alternate views are not carried. The string constructors parse
 * semicolon-separated address lists and chain bcc to cc to the base constructor. Init runs first
 * in every constructor, so all lists and addresses start non-null with empty strings and HTML on.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace LorraTia.Domain.AbacusEmail.Service
{
    [Serializable()]
    public class SerializableMailMessage
    {
        /// <summary>
        /// Zero by default; it is only stored here.
        /// </summary>
        public int SendMailDelayInSeconds { get; set; }
        public SerializableMailAddress From { get; set; }
        public SerializableMailAddress ReplyTo { get; set; }
        public List<SerializableMailAddress> To { get; set; }
        public List<SerializableMailAddress> Bcc { get; set; }
        public List<SerializableMailAddress> Cc { get; set; }
        public MailPriority Priority { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsBodyHtml { get; set; }

        public SerializableMailMessage()
        {
            Init();
        }

        /// <summary>
        /// Init must run before Dehydrate, which appends to the lists Init creates.
        /// </summary>
        public SerializableMailMessage(MailMessage smtpMessage)
        {
            Init();
            Dehydrate(smtpMessage);
        }

        public SerializableMailMessage(string from, string subject, string body, string toAddress, bool isBodyHtml, int sendMailDelayInSeconds)
        {
            Init();
            SendMailDelayInSeconds = sendMailDelayInSeconds;
            Subject = subject;
            Body = body;
            // Only the address is kept; user, host and display name are left empty.
            From = new SerializableMailAddress(string.Empty, string.Empty, from, string.Empty);
            // Split on ';' with empty entries skipped, so "a@x;;b@x;" yields two recipients. A
            // null toAddress throws out of the constructor.
            string[] singleToProperties = toAddress.Split(';');
            foreach (string tomailAddress in singleToProperties)
            {
                if (!string.IsNullOrEmpty(tomailAddress))
                    this.To.Add(new SerializableMailAddress(string.Empty, string.Empty, tomailAddress, string.Empty));
            }
            IsBodyHtml = isBodyHtml;
        }

        /// <summary>
        /// Also adds the semicolon-separated cc email addresses.
        /// </summary>
        public SerializableMailMessage(string from, string subject, string body, string toAddress, string ccAddress, bool isBodyHtml, int sendMailDelayInSeconds)
            : this(from, subject, body, toAddress, isBodyHtml, sendMailDelayInSeconds)
        {
            try
            {
                // A null or empty cc leaves Cc empty. Any exception in the loop is swallowed,
                // which keeps whatever was added.
                if (string.IsNullOrEmpty(ccAddress)) return;
                string[] singleCCProperties = ccAddress.Split(';');
                foreach (string ccMailAddress in singleCCProperties)
                {
                    if (!string.IsNullOrEmpty(ccMailAddress))
                        this.Cc.Add(new SerializableMailAddress(string.Empty, string.Empty, ccMailAddress, string.Empty));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Also adds the semicolon-separated cc and bcc email addresses.
        /// </summary>
        public SerializableMailMessage(string from, string subject, string body, string toAddress, string ccAddress, string bccAddress, bool isBodyHtml, int sendMailDelayInSeconds)
            : this(from, subject, body, toAddress, ccAddress, isBodyHtml, sendMailDelayInSeconds)
        {
            try
            {
                // A null bccAddress throws in Split, and the catch swallows it, leaving Bcc empty
                // while To and Cc are kept.
                string[] singleBccProperties = bccAddress.Split(';');
                foreach (string bccMailAddress in singleBccProperties)
                {
                    if (!string.IsNullOrEmpty(bccMailAddress))
                        this.Bcc.Add(new SerializableMailAddress(string.Empty, string.Empty, bccMailAddress, string.Empty));
                }
            }
            catch (Exception)
            {
            }
        }

        private void Init()
        {
            SendMailDelayInSeconds = 0;
            From = new SerializableMailAddress();
            this.ReplyTo = new SerializableMailAddress();
            To = new List<SerializableMailAddress>();
            Bcc = new List<SerializableMailAddress>();
            Cc = new List<SerializableMailAddress>();
            Priority = MailPriority.Normal;
            Subject = string.Empty;
            Body = string.Empty;
            // HTML is the default, but every constructor that takes values or a MailMessage
            // overwrites it.
            IsBodyHtml = true;
        }

        public void Dehydrate(MailMessage mailMsg)
        {
            // The source message must have a From address; a null From throws
            // NullReferenceException.
            this.From = new SerializableMailAddress(mailMsg.From.User, mailMsg.From.Host, mailMsg.From.Address, mailMsg.From.DisplayName);

            if (mailMsg.ReplyTo != null)
                this.ReplyTo = new SerializableMailAddress(mailMsg.ReplyTo.User, mailMsg.ReplyTo.Host, mailMsg.ReplyTo.Address, mailMsg.ReplyTo.DisplayName);

            // The lists are appended to, not cleared, so calling Dehydrate twice on one object
            // duplicates every recipient.
            foreach (MailAddress to in mailMsg.To)
            {
                this.To.Add(new SerializableMailAddress(to.User, to.Host, to.Address, to.DisplayName));
            }

            foreach (MailAddress bcc in mailMsg.Bcc)
            {
                this.Bcc.Add(new SerializableMailAddress(bcc.User, bcc.Host, bcc.Address, bcc.DisplayName));
            }

            foreach (MailAddress cc in mailMsg.CC)
            {
                this.Cc.Add(new SerializableMailAddress(cc.User, cc.Host, cc.Address, cc.DisplayName));
            }

            Priority = mailMsg.Priority;
            Subject = mailMsg.Subject;
            Body = mailMsg.Body;
            IsBodyHtml = mailMsg.IsBodyHtml;
        }

        public MailMessage Rehydrate()
        {
            // Convert from the persisted object to a SmtpMessage used to launch SMTP mail
            MailMessage mailMsg = new MailMessage();

            // An empty From.Address, as left by the parameterless constructor, makes MailAddress
            // throw.
            mailMsg.From = new MailAddress(From.Address, From.DisplayName);

            // ReplyTo is skipped when its address is empty, which is Init's default.
            if (!string.IsNullOrEmpty(ReplyTo.Address))
                mailMsg.ReplyTo = new MailAddress(ReplyTo.Address, ReplyTo.DisplayName);

            mailMsg.Priority = Priority;
            mailMsg.Subject = Subject;
            mailMsg.Body = Body;
            mailMsg.IsBodyHtml = IsBodyHtml;

            // Only Address and DisplayName are used when rebuilding; User and Host are ignored.
            foreach (SerializableMailAddress to in To)
            {
                mailMsg.To.Add(new MailAddress(to.Address, to.DisplayName));
            }

            foreach (SerializableMailAddress cc in Cc)
            {
                mailMsg.CC.Add(new MailAddress(cc.Address, cc.DisplayName));
            }

            foreach (SerializableMailAddress bcc in Bcc)
            {
                mailMsg.Bcc.Add(new MailAddress(bcc.Address, bcc.DisplayName));
            }

            return mailMsg;
        }
    }

    /// <summary>
    /// Serializable address record used by SerializableMailMessage for sender, reply-to and
    /// recipients.
    /// </summary>
    [Serializable()]
    public class SerializableMailAddress
    {
        public string DisplayName { get; set; }
        public string User { get; set; }
        public string Host { get; set; }
        public string Address { get; set; }

        public SerializableMailAddress()
        {
            Init();
        }

        /// <summary>
        /// Arguments are stored as given, so a null argument overrides Init's empty string.
        /// </summary>
        public SerializableMailAddress(string user, string host, string address, string displayName)
        {
            Init();
            this.User = user;
            this.Host = host;
            this.Address = address;
            this.DisplayName = displayName;
        }

        private void Init()
        {
            this.DisplayName = string.Empty;
            this.User = string.Empty;
            this.Host = string.Empty;
            this.Address = string.Empty;
        }
    }
}
