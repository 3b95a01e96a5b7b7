/*
 * Holds one email's recipient, sender, subject and body, and whether the body is HTML.
 */
namespace LorraTia.AMFunctions
{
    public class AbacusEmail
    {
        public string emailTo { get; set; }

        public string emailFrom { get; set; }

        public string emailSubject { get; set; }

        public string emailBody { get; set; }

        public bool isHTML { get; set; }
    }
}
