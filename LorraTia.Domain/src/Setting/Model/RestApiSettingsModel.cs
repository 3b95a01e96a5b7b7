/*
 * Plain holder with no logic: an enable flag, login, pwd and email text, a login attempt count,
 * seven ag_ flags, one ew_ flag and three lq_ strings. Only pk is nullable, so a new instance
 * starts with every flag false and the count at 0.
 */
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Setting.Model
{
    public class RestApiSettingsModel
    {
        public bool enable { get; set; }
        public string login { get; set; }
        public string pwd { get; set; }

        public string email { get; set; }

        public int loginAttemptCount { get; set; }

        public bool ag_names { get; set; }
        public bool ag_events { get; set; }
        public bool ag_matters { get; set; }
        public bool ag_notes { get; set; }
        public bool ag_documents { get; set; }
        public bool ag_extradbs { get; set; }
        public bool ag_other { get; set; }

        public bool ew_IgnoreEthicalWallRestrictions { get; set; }

        public string lq_names { get; set; }
        public string lq_matters { get; set; }
        public string lq_events { get; set; }
        public long? pk { get; set; }
    }
}
