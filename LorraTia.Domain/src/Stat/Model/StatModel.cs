/*
 * Holds the string codes for statistic types and domains, and the record that counts how often one
 * user hit one type/option pair. StatModelMap reads and writes StatModel rows, and ManageStats
 * uses them to keep per-user usage counters.
 */
using LorraTia.DataAccessLayer.Common;
using System.Web;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Stat.Model
{
    /// <summary>
    /// Codes stored in StatModel.type; MapStatDefaults falls back to QUERY when no type is given.
    /// </summary>
    public sealed class StatMode
    {
        public const string QUERY = "Q";
        public const string INSERT = "C";
        public const string UPDATE = "U";
        public const string DELETE = "E";
    }

    public sealed class StatDomain
    {
        public const string USER = "W_USER";
        public const string USERCLIENT = "W_USERCLIENT";
        public const string AUTHENTICATION = "W_TOKENRULE";
        public const string CONTACT = "W_CONTACT";
        public const string COMPANY = "W_COMPANY";
        public const string DOCUMENT = "W_DOCUMENT";
        public const string EVENT = "W_EVENT";
        public const string LAWCODE = "W_LAWCODE";
        public const string LAWEMAIL = "W_LAWEMAIL";
        public const string LAWCOURT = "W_LAWCOURT";
        public const string LAWNOTE = "W_LAWNOTE";
        public const string MATTER = "W_MATTER";
        public const string MATTEREXT = "W_MATTEREXT";
        public const string TIMEKEEPER = "W_TIMEKEEPER";
        public const string TIMETICKETCODE = "W_TTCODE";
        public const string TIMETICKETCATEGORY = "W_TTCATEGORY";
        public const string TIMETICKETTYPE = "W_TTTYPE";
        public const string TIMETICKET = "W_TIMETICKET";
        public const string ZIP = "W_ZIP";
        public const string SETTING = "W_SETTING";
    }

    /// <summary>
    /// One row of the Stat table, with nullable count and pk. Both stay null when the stored text
    /// does not parse as a long.
    /// </summary>
    public class StatModel
    {
        public string userId { get; set; }
        public string type { get; set; }
        public string optionId { get; set; }
        public long? count { get; set; }
        public long? pk { get; set; }
    }
}
