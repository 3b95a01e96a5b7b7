using LorraTia.Common;
using LorraTia.Common.Models.UserInfo;

namespace LorraTia.Domain.User.Service
{
    /// <summary>
    /// The connection strings of each company's database, made from the company's record and the
    /// program's settings, and kept in AppSettingsStore under "dbconn_" / "dbconn_freefile_" and the
    /// company id.
    /// A company record that carries a connection string keeps it. A PostgreSQL company gets
    /// Host/Port/Database/Search Path from its record and the database login from the settings
    /// thyme4 (user) and paprika5 (password), as the membership database does; its free tables are
    /// in the same database. An Advantage company gets the settings dbconn / dbconn_freefile with
    /// {dbpath} replaced by its data path.
    /// </summary>
    public sealed class AppSettingsStoreByCompany
    {
        private static readonly AppSettingsStoreByCompany instance = new AppSettingsStoreByCompany();
        private readonly AppSettingsStore store = AppSettingsStore.Instance;

        private AppSettingsStoreByCompany() { }

        public static AppSettingsStoreByCompany Instance { get { return instance; } }

        public string AddSettingConnxString(CompanyInfo companyInfo)
        {
            return Add("dbconn_", companyInfo, companyInfo.connectionString, "dbconn");
        }

        public string AddSettingConnxString_FreeFile(CompanyInfo companyInfo)
        {
            return Add("dbconn_freefile_", companyInfo, null, "dbconn_freefile");
        }

        private string Add(string prefix, CompanyInfo ci, string given, string templateKey)
        {
            string connectionString;
            if (!string.IsNullOrWhiteSpace(given))
                connectionString = given;
            else if (ci.ispostgres)
                connectionString = string.Format("Host={0};Port={1};Database={2};Username={3};Password={4};Search Path={5}",
                    ci.dbhost, string.IsNullOrWhiteSpace(ci.dbport) ? "5432" : ci.dbport, ci.dbname,
                    store.GetSetting("thyme4"), store.GetSetting("paprika5"), ci.dbschema);
            else
                connectionString = (store.GetSetting(templateKey) ?? "").Replace("{dbpath}", ci.dbPath ?? "");
            store.AddSetting(prefix + ci.CompanyId, connectionString);
            return connectionString;
        }
    }
}
