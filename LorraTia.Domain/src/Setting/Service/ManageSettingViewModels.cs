/*
 * Assembles a user's settings view model and answers single-setting lookups and upserts against
 * it. GetSettingViewModel gathers system setup values (only with accounting access), LawSys values
 * and the user's options, plus three firm flags as text. GetSetting checks user options first,
 * then reflects over the system setup and LawSys models, and returns "Setting Not Found" when
 * nothing has a value. UpsertSetting uses that lookup to decide, for each incoming option, whether
 * to update a stored row, create one or skip it.
 */
using System;
using LorraTia.Common.Models;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;
using System.Linq;
using System.Reflection;

namespace LorraTia.Domain.Setting.Service
{
    public class ManageSettingViewModels : IManageSettingViewModels
    {
        
        IManageSystemSetup manageSystemSetup = new ManageSystemSetup();
        IManageLawSys manageLawSys = new ManageLawSys();
        IManageUserOption manageUserOption = new ManageUserOption();
        IManageLawSysIni manageLawSysIni = new ManageLawSysIni();

        #region SettingViewModel
        public SettingViewModel GetSettingViewModel(UserViewModel uvm)
        {
            SettingViewModel settingViewModel = new SettingViewModel();

            // if user has access to accounting get settings from SystemSetup
            if (uvm.userCompany.hasAccountingAccess == true)
            {
                var systemSetup = manageSystemSetup.GetSettingsFromSystemSetup(uvm);
                settingViewModel.settingsSystemSetup = systemSetup;
            }

            // get values from LawSys
            var lawSys = manageLawSys.GetSettingsFromLawSys(uvm);
            settingViewModel.settingLawSys = lawSys;

            var userOptions = manageUserOption.GetSettingsFromUserOptionByWebUserID(uvm);
            settingViewModel.userOptionModel = userOptions;

            // These three entries are added on every call, whether or not accounting access is on.
            settingViewModel.otherSettings.Add("lawsysini_autoIncrContactNum",uvm.userCompany.autoIncrementContactNumber.ToString());
            settingViewModel.otherSettings.Add("lawsysini_autoIncrMatterNum", uvm.userCompany.autoIncrementMatterNumber.ToString());
            settingViewModel.otherSettings.Add("AMClass_HasAccouting", uvm.userCompany.hasAccountingAccess.ToString());
            return settingViewModel;
        }

        public string GetSetting(UserViewModel uvm, string settingName, string application, string section = "")
        {
            IManageUserOption manageUserOption = new ManageUserOption();
            var setting = manageUserOption.GetUserOptionByAppSettingAndSection(uvm, application, settingName, section);
            // setting may be null. A null, empty or blank value counts as absent and falls through
            // to the firm-wide models.
            string settingValue = setting?.settingValue;

            if (!string.IsNullOrWhiteSpace(settingValue))
            {
                return settingValue;
            }

            // Get Setting From Setting VM
            SettingViewModel settingViewModel = GetSettingViewModel(uvm);

            // settingsSystemSetup is only filled when the firm has accounting access; otherwise
            // reflection on it is skipped.
            PropertyInfo prop = settingViewModel.settingsSystemSetup?.GetType().GetProperty(settingName);

            if (prop != null)
            {
                var propVal = prop.GetValue(settingViewModel.settingsSystemSetup);

                // A property whose value is null falls through to the LawSys check instead of
                // returning.
                if(propVal!= null)
                    return propVal.ToString();
            }


            // Property names are matched case-sensitively. "timezone" returns LawSysModel.timezone
            // as text, a bool such as allowMobileAccess comes back as "True" or "False", and
            // "TimeZone" finds nothing.
            PropertyInfo prop1 = settingViewModel.settingLawSys.GetType().GetProperty(settingName);

            if (prop1 != null)
            {
                var propVal1 = prop1.GetValue(settingViewModel.settingLawSys);

                if (propVal1 != null)
                    return propVal1.ToString();
            }

            // UpsertSetting compares against this exact text, so the two must stay the same.
            return "Setting Not Found";
        }

        public void UpsertSetting<T>(UserViewModel uvm, SettingViewModel model, JSResponse<T> jsr)
        {
            if (model.userOptionModel.Count() < 1)
                return;

            foreach (var setting in model.userOptionModel)
            {
                // The result is used only as a found or not-found test. When there is no user
                // option value, each call rebuilds the whole settings view model.
                var Id = GetSetting(uvm, setting.settingName, setting.application, setting.section);

                // Found means some value exists, in user options or the firm-wide settings; the
                // update path creates a user option row when none is present.
                if (Id != "Setting Not Found")
                {
                    IManageUserOption manageUserOption = new ManageUserOption();
                    UserOptionModel origSetting;
                    if (setting.uid.HasValue)
                    {
                        // With a uid, the stored row is fetched directly and the lookup by
                        // application, name and section is skipped.
                        origSetting = manageUserOption.GetUserOptionByUid(uvm, setting.uid.ToString());
                    }
                    else
                    {
                        origSetting =
                            manageUserOption.GetUserOptionByAppSettingAndSection(uvm, setting.application,
                                setting.settingName, setting.section);
                        if (origSetting == null)
                        {
                            manageUserOption.SaveUserOption(uvm, setting, jsr);
                            continue;
                        }
                        // The stored uid is copied so that the uid-based save below receives it.
                        setting.uid = origSetting.uid;
                    }

                    // These four fields are overwritten from the stored row, so the only part of
                    // the incoming option carried into the save is its value.
                    setting.application = origSetting.application;
                    setting.section = origSetting.section;
                    setting.appOperator = origSetting.appOperator;
                    setting.settingName = origSetting.settingName;

                    // This is an ordinal string comparison: a stored "10" against an incoming "10"
                    // saves nothing, while against "15" it saves the new value.
                    if (origSetting.settingValue != setting.settingValue)
                    {
                        manageUserOption.SaveUserOption(uvm, setting.uid, setting, jsr);
                    }
                }
                else
                {
                    // Names found nowhere are saved only for the WEBAPI and RULEAPI applications;
                    // any other unknown name is skipped with nothing written to jsr.
                    if (setting.application == "WEBAPI" || setting.application == "RULEAPI")
                    {
                        manageUserOption.SaveUserOption(uvm, setting, jsr);
                    }
                }
            }
        }

        #endregion
    }
}
