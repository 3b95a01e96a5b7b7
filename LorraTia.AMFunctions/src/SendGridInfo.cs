/*
 * Carries the SMTP host, port, fallback sender and login that MailManager reads. Host, port and
 * sender are fixed at construction; the user id and password can be replaced later.
 */
namespace LorraTia.AMFunctions
{
    public class SendGridInfo
    {
        public SendGridInfo(string SmtpProvider, int SmtpProviderPort, string DefaultMailSender, string MailUserId, string MailUserPassword)
        {
            this.SmtpProvider = SmtpProvider;
            this.SmtpProviderPort = SmtpProviderPort;
            this.DefaultMailSender = DefaultMailSender;
            this.MailUserId = MailUserId;
            this.MailUserPassword = MailUserPassword;
        }
        public string SmtpProvider { get; }
        public int SmtpProviderPort { get; }
        public string DefaultMailSender { get; }
        public string MailUserId { get; set; }
        public string MailUserPassword { get; set; }
    }
}
