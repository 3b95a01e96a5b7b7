/*
 * Plain data carriers for outgoing mail requests: a basic message with sender, recipient, subject,
 * body and an HTML flag; a subclass adding strings to substitute into the body; and a notification
 * payload naming a contact or matter plus the sender.
 */
using System;
using System.Collections.Generic;

namespace LorraTia.Domain.AbacusEmail.Model
{
    public class AbacusEmailModel
    {
        public string emailTo { get; set; }
        public string emailFrom { get; set; }
        public string emailSubject { get; set; }
        public string emailBody { get; set; }
        public bool isHTML { get; set; }
    }

    public class AbacusEmailModelwEncryptedItems : AbacusEmailModel
    {
        /// <summary>
        /// Order matters: ManageAbacusEmails replaces the placeholder "[n]" in emailBody with the
        /// item at index n.
        /// </summary>
        public List<string> encryptedItems { get; set; }
    }

    public class AbacusAfterSaveNotificationEmailModel
    {
        public string domain { get; set; }
        public string domainUid { get; set; }
        public string contactUid { get; set; }
        public string matterUid { get; set; }
        public string senderUid { get; set; }
        public string senderName { get; set; }
        public DateTime dateOfEntry { get; set; }
    }

}
