/*
 * Settings holder with an enable flag, login, pwd and email strings, a login attempt count, ag_
 * and ew_ boolean switches and lq_ strings; it contains no logic.
 */
namespace LorraTia.AdvantageProvider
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
        /// <summary>
        /// The nullable key lets a settings object exist with no pk value, and it stays null until
        /// assigned.
        /// </summary>
        public long? pk { get; set; }
    }
}
