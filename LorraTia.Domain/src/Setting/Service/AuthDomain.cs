/*
 * Offers a fixed set of named values, each wrapping one string. Outside code cannot construct new
 * instances, because the constructor is private.
 */
namespace LorraTia.Domain.Setting.Service
{
    public class AuthDomain
    {
        /// <summary>
        /// Private, so the static properties below are the only way to obtain an instance.
        /// </summary>
        private AuthDomain(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The setter is public, so a caller may change the text of an instance it holds. This does
        /// not affect later reads of the static properties, since each read builds a fresh object.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Each getter creates a new instance on every read, and the class does not override
        /// equality, so AuthDomain.Contact == AuthDomain.Contact is false; compare Value instead.
        /// </summary>
        public static AuthDomain AbacusEmail => new AuthDomain("AbacusEmail");
        public static AuthDomain Dashboard => new AuthDomain("dashboard");
        public static AuthDomain Contact => new AuthDomain("Contact");
        public static AuthDomain Company => new AuthDomain("Company");
        public static AuthDomain Delta => new AuthDomain("Delta");
        public static AuthDomain Event => new AuthDomain("Event");
        public static AuthDomain Matter => new AuthDomain("Matter");
        public static AuthDomain MatterToContactxRef => new AuthDomain("MatterToContactxRef");
        public static AuthDomain MatterExt => new AuthDomain("MatterExt");
        public static AuthDomain Document => new AuthDomain("Document");
        public static AuthDomain LawEmail => new AuthDomain("LawEmail");
        public static AuthDomain LawCode => new AuthDomain("LawCode");
        public static AuthDomain LawCourt => new AuthDomain("LawCourt");
        public static AuthDomain TimeTicket => new AuthDomain("TimeTicket");
        public static AuthDomain TimeTicketCategory => new AuthDomain("TimeTicketCategory");
        public static AuthDomain TimeTicketCode => new AuthDomain("TimeTicketCode");
        public static AuthDomain TimeTicketType => new AuthDomain("TimeTicketCode");
        public static AuthDomain TimeKeeper => new AuthDomain("TimeKeeper");
        public static AuthDomain LawNote => new AuthDomain("LawNote");
        public static AuthDomain Setting => new AuthDomain("Setting");
        public static AuthDomain User => new AuthDomain("User");
        public static AuthDomain UserClient => new AuthDomain("UserClient");
        public static AuthDomain Zip => new AuthDomain("Zip");
    }
}
