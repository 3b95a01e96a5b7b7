/*
 * Converts a MailMessage into a plain [Serializable] form and back. Dehydrate copies sender,
 * reply-to, recipients, priority, subject and body; Rehydrate builds a new MailMessage from them.
 * The string constructors split semicolon-separated address lists, chaining so the bcc version
 * runs the cc version, which runs the base one first. Attachments and alternate views are not
 * carried, and neither conversion uses SendMailDelayInSeconds.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace LorraTia.AMFunctions {
    [Serializable]
    public class SerializableMailMessage {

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

        public SerializableMailMessage() {
            Init();
        }

        public SerializableMailMessage(MailMessage smtpMessage) {
            Init();
            Dehydrate(smtpMessage);
        }

        public SerializableMailMessage(string from, string subject, string body, string toAddress, bool isBodyHtml, int sendMailDelayInSeconds) {
            Init();
            SendMailDelayInSeconds = sendMailDelayInSeconds;
            Subject = subject;
            Body = body;
            From = new SerializableMailAddress(String.Empty, String.Empty, from, String.Empty);

            var addresses = toAddress.Split(';');
            foreach(var address in addresses) {
                if (!string.IsNullOrEmpty(address))
                    To.Add(new SerializableMailAddress(String.Empty, String.Empty, address, String.Empty));
            }

            IsBodyHtml = isBodyHtml;
        }

        /// <summary>
        /// The chained constructor runs first, so its exceptions still propagate. The try here
        /// covers only the cc list, and anything that fails inside it is dropped silently.
        /// </summary>
        public SerializableMailMessage(string from, string subject, string body, string toAddress, string ccAddress, bool isBodyHtml, int sendMailDelayInSeconds) : this(from, subject, body, toAddress, isBodyHtml, sendMailDelayInSeconds) {
            try {
                if (!String.IsNullOrEmpty(ccAddress)) {
                    var addresses = ccAddress.Split(';');
                    foreach (var address in addresses) {
                        if (!string.IsNullOrEmpty(address))
                            Cc.Add(new SerializableMailAddress(String.Empty, String.Empty, address, String.Empty));
                    }
                }
            }
            catch(Exception) { }
        }

        public SerializableMailMessage(string from, string subject, string body, string toAddress, string ccAddress, string bccAddress, bool isBodyHtml, int sendMailDelayInSeconds) : this(from, subject, body, toAddress, ccAddress, isBodyHtml, sendMailDelayInSeconds) {
            try {
                // Unlike ccAddress, bccAddress is not checked for null first. A null makes Split
                // throw, the empty catch absorbs it, and Bcc stays empty.
                var addresses = bccAddress.Split(';');
                foreach (var address in addresses) {
                    if (!string.IsNullOrEmpty(address))
                        Bcc.Add(new SerializableMailAddress(String.Empty, String.Empty, address, String.Empty));
                }
            }
            catch(Exception) { }
        }

        /// <summary>
        /// Every constructor runs Init before setting anything, so To, Cc and Bcc are non-null when
        /// entries are added. IsBodyHtml defaults to true.
        /// </summary>
        void Init() {
            SendMailDelayInSeconds = 0;
            From = new SerializableMailAddress();
            ReplyTo = new SerializableMailAddress();
            To = new List<SerializableMailAddress>();
            Bcc = new List<SerializableMailAddress>();
            Cc = new List<SerializableMailAddress>();
            Priority = MailPriority.Normal;
            Subject = String.Empty;
            Body = String.Empty;
            IsBodyHtml = true;
        }

        /// <summary>
        /// Adds to the existing To, Bcc and Cc lists without clearing them, so calling it on a
        /// filled instance appends duplicates. A null From throws.
        /// </summary>
        public void Dehydrate(MailMessage mailMsg) {
            From = new SerializableMailAddress(mailMsg.From.User, mailMsg.From.Host, mailMsg.From.Address, mailMsg.From.DisplayName);
            if (mailMsg.ReplyTo != null)
                ReplyTo = new SerializableMailAddress(mailMsg.ReplyTo.User, mailMsg.ReplyTo.Host, mailMsg.ReplyTo.Address, mailMsg.ReplyTo.DisplayName);
            foreach (var mailAddr in mailMsg.To) {
                To.Add(new SerializableMailAddress(mailAddr.User, mailAddr.Host, mailAddr.Address, mailAddr.DisplayName));
            }
            foreach (var mailAddr in mailMsg.Bcc) {
                Bcc.Add(new SerializableMailAddress(mailAddr.User, mailAddr.Host, mailAddr.Address, mailAddr.DisplayName));
            }
            foreach (var mailAddr in mailMsg.CC) {
                Cc.Add(new SerializableMailAddress(mailAddr.User, mailAddr.Host, mailAddr.Address, mailAddr.DisplayName));
            }
            Priority = mailMsg.Priority;
            Subject = mailMsg.Subject;
            Body = mailMsg.Body;
            IsBodyHtml = mailMsg.IsBodyHtml;
        }

        /// <summary>
        /// Uses only Address and DisplayName and ignores User and Host. Each MailAddress
        /// constructor validates its address, so a bad stored string throws here rather than when
        /// it was added.
        /// </summary>
        public MailMessage Rehydrate() {
            MailMessage mailMsg = new MailMessage();
            mailMsg.From = new MailAddress(this.From.Address, this.From.DisplayName);
            // The default ReplyTo has an empty Address, so a message without a reply-to comes back
            // without one.
            if(!String.IsNullOrEmpty(ReplyTo.Address))
                mailMsg.ReplyTo = new MailAddress(ReplyTo.Address, ReplyTo.DisplayName);
            mailMsg.Priority = Priority;
            mailMsg.Subject = Subject;
            mailMsg.Body = Body;
            mailMsg.IsBodyHtml = IsBodyHtml;
            foreach (var sMailAddr in To) {
                mailMsg.To.Add(new MailAddress(sMailAddr.Address, sMailAddr.DisplayName));
            }
            foreach (var sMailAddr in Cc) {
                mailMsg.CC.Add(new MailAddress(sMailAddr.Address, sMailAddr.DisplayName));
            }
            foreach (var sMailAddr in Bcc) {
                mailMsg.Bcc.Add(new MailAddress(sMailAddr.Address, sMailAddr.DisplayName));
            }

            return mailMsg;
        }
    }

    /// <summary>
    /// Stores an address as four strings. Init starts them empty, but the four-argument constructor
    /// overwrites them with whatever is passed, nulls included.
    /// </summary>
    [Serializable]
    public class SerializableMailAddress {

        public string DisplayName { get; set; }

        public string User { get; set; }

        public string Host { get; set; }

        public string Address { get; set; }

        public SerializableMailAddress() {
            Init();
        }

        public SerializableMailAddress(string user, string host, string address, string displayName) {
            Init();
            User = user;
            Host = host;
            Address = address;
            DisplayName = displayName;
        }

        void Init() {
            DisplayName = String.Empty;
            User = String.Empty;
            Host = String.Empty;
            Address = String.Empty;
        }
    }
}
