/*
 * Reads, checks and writes the remote API settings, which live as JSON in the one LawPersist row
 * named by SettingName. GetSettings gives an empty model when the row is missing or blank.
 * ValidateSettings reports every failed check together rather than stopping at the first.
 * SaveSettings and ResetInvalidPwdAttempts both write through Save, which inserts the row when it
 * is absent and otherwise updates it only if the JSON has changed.
 */
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common.Models;
using LorraTia.Domain.QueryRestriction.Model;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.User.Model;
using ModuleB.Models;
using Newtonsoft.Json;
using TelbeFen;

namespace ModuleB.ZalsaLix
{
    /// <summary>
    /// The remote API provisioning settings: one LawPersist row "RestProvSettings" holding the settings as
    /// JSON (the row the REST API reads when the local install signs in). The password is kept as a BCrypt hash.
    /// </summary>
    public class ManageRestApiSettings
    {
        public const string SettingName = "RestProvSettings";
        private readonly IManageLawPersist manageLawPersist = new ManageLawPersist();

        public IRestApiSettingsModel GetSettings(UserViewModel uvm)
        {
            LawPersistModel row = manageLawPersist.GetLawPersistBySettingName(uvm, SettingName);
            if (row == null || string.IsNullOrWhiteSpace(row.json))
                return new IRestApiSettingsModel();
            return JsonConvert.DeserializeObject<IRestApiSettingsModel>(row.json);
        }

        public IValidationResponse ValidateSettings(UserViewModel uvm, IRestApiSettingsModel model, List<QueryRestrictionModel> lawQueryList)
        {
            var response = new IValidationResponse();
            // Each failed check marks the response unsuccessful and adds one error, so the form
            // can show all problems at once.
            void Error(string field, string msg) { response.success = false; response.validationErrors.Add(new ValidationError { fieldName = field, errorMsg = msg }); }

            if (model.enable)
            {
                if (string.IsNullOrWhiteSpace(model.login)) Error("login", "A login is required when the Remote API is enabled.");
                // A one-character password counts as missing: "a" fails and "ab" passes.
                if (string.IsNullOrWhiteSpace(model.pwd) || model.pwd.Length <= 1) Error("pwd", "A password is required when the Remote API is enabled.");
            }
            // A blank email is allowed; a filled one only has to contain "@".
            if (!string.IsNullOrWhiteSpace(model.email) && !model.email.Contains("@")) Error("email", "The email address is not valid.");
            void CheckRestriction(string field, string id, ManageLawQuery.LQDomains domain)
            {
                // The id must match a query with the same id whose tableAlias is the domain's
                // name. For example, lq_events "12" passes only if a query has id "12" and
                // tableAlias "EVENTS". A null list counts as empty, so any non-blank id then
                // fails.
                if (!string.IsNullOrWhiteSpace(id) && !(lawQueryList ?? new List<QueryRestrictionModel>()).Any(q => q.id == id && q.tableAlias == domain.ToString()))
                    Error(field, $"The {domain.ToString().ToLower()} restriction {id} does not exist.");
            }
            CheckRestriction("lq_events", model.lq_events, ManageLawQuery.LQDomains.EVENTS);
            CheckRestriction("lq_matters", model.lq_matters, ManageLawQuery.LQDomains.MATTERS);
            CheckRestriction("lq_names", model.lq_names, ManageLawQuery.LQDomains.NAMES);
            return response;
        }

        /// <summary>
        /// Saves the settings; a password typed in the form (not already a hash) is stored as its BCrypt hash.
        /// </summary>
        public void SaveSettings(UserViewModel uvm, IRestApiSettingsModel model)
        {
            // The JSON round trip makes a separate RestApiSettingsModel, so hashing the password
            // below leaves the caller's model as typed.
            var stored = JsonConvert.DeserializeObject<RestApiSettingsModel>(JsonConvert.SerializeObject(model));
            // BCrypt hashes begin with "$2", so a stored hash that comes back unchanged from the
            // form is not hashed a second time.
            if (!string.IsNullOrEmpty(stored.pwd) && !stored.pwd.StartsWith("$2"))
                stored.pwd = TelbeFenDLL.BCrypt(stored.pwd, 12);
            Save(uvm, stored);
        }

        public IRestApiSettingsModel ResetInvalidPwdAttempts(UserViewModel uvm, IRestApiSettingsModel model)
        {
            IRestApiSettingsModel current = GetSettings(uvm);
            // Only the attempt counter changes. The freshly read settings are saved and returned
            // so that the caller shows what is stored.
            current.loginAttemptCount = 0;
            Save(uvm, current);
            return current;
        }

        private void Save(UserViewModel uvm, RestApiSettingsModel settings)
        {
            LawPersistModel row = manageLawPersist.GetLawPersistBySettingName(uvm, SettingName);
            var jsr = new JSResponse<LawPersistModel>();
            // With no row yet, a new row is inserted under SettingName.
            if (row == null)
            {
                manageLawPersist.SaveLawPersist(uvm, new LawPersistModel { settingName = SettingName, json = JsonConvert.SerializeObject(settings) }, jsr);
            }
            else if (row.json != JsonConvert.SerializeObject(settings))
            {
                row.json = JsonConvert.SerializeObject(settings);
                // The existing row is updated by its pk. The comparison above skips the write when
                // the serialized settings equal what is stored.
                manageLawPersist.SaveLawPersist(uvm, row.pk, row, jsr);
            }
        }
    }
}
