/*
 * Holds a settings bundle: one system setup model, one LawSysModel, a list of per-user option rows
 * and a free string dictionary. The constructor creates each of these, so none starts null.
 */
using System;
using System.Collections.Generic;

namespace LorraTia.Domain.Setting.Model
{
    public class SettingViewModel
    {
        public SystemSetupModel settingsSystemSetup;
        public LawSysModel settingLawSys;
        public List<UserOptionModel> userOptionModel;

        public Dictionary<string,string> otherSettings;


        public SettingViewModel()
        {
            settingsSystemSetup = new SystemSetupModel();
            settingLawSys = new LawSysModel();
            userOptionModel = new List<UserOptionModel>();
            otherSettings = new Dictionary<string, string>();


        }
    }
    public class UserOptionModel
    {
        /// <summary>
        /// uid is nullable because UserOptionModelMap sets it only when the uniqueidentifier column
        /// parses as a 64-bit integer.
        /// </summary>
        public Nullable<Int64> uid { get; set; }
        public String appOperator { get; set; }
        public String application { get; set; }
        public String section { get; set; }
        public String settingName { get; set; }
        public String settingValue { get; set; }
        public String settingData { get; set; }
        public String calcWebUserID { get; set; }
    }
}
