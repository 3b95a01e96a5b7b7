/*
 * Runs health checks and reports them through a JSResponse that carries a HeartBeatModel. Each
 * public entry point creates a fresh message list and sets jsr.success to true. It then calls
 * private checks that each add a readable line per result and only ever set success to false, so
 * one failed check leaves the whole response failed. Most exceptions are caught inside the check
 * that raised them, logged as CRITICAL and recorded in jsr.error under a check-specific key, so
 * later checks still run. The boolean returns of CheckHeartBeat and CheckUserLogin are true
 * whenever they complete; callers read jsr.success for the verdict.
 */
using LorraTia.Common;
using LorraTia.Common.Interfaces;
using LorraTia.Common.Models;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.HeartBeat.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.UserClient.Model;
using LorraTia.Domain.UserClient.Service;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.HeartBeat.Service
{
    public class ManageHeartBeat
    {
        private Logger log = Logger.Instance;

        /// <summary>
        /// Runs the config check, then the per-company database check, then the library check, and
        /// stores the accumulated messages as jsr.model. The library check is skipped when the
        /// debugcodes setting contains NoLorraTiaDLL; a skipped check only writes an INFO log
        /// entry, adds no message and leaves success unchanged.
        /// </summary>
        public bool CheckHeartBeat(string CallerName, JSResponse<HeartBeatModel> jsr, List<WebUserCompany> webUserCompanyList = null)
        {
            HeartBeatModel hb = new HeartBeatModel();
            hb.message = new List<string>();
            jsr.success = true;
            hb.message.Add("This is " + CallerName + ". You found me!");

            FindWebConfig(hb, jsr);
            FindDatabase(hb, jsr, webUserCompanyList);

            AppSettingsStore settings = AppSettingsStore.Instance;
            // This is read outside any try block, so anything thrown here reaches the caller
            // instead of being recorded in jsr.error.
            string debugCodes = settings.GetSetting("debugcodes");
            //debug code
            if (debugCodes.Contains("NoLorraTiaDLL"))
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.INFO,
                    message = "LorraTia DLL disabled. 'LorraTia DLL' check is being skipped. ",
                    username = CallerName
                });
            }
            else
            {
                FindAbacusComDLL(hb, jsr);
            }

            // The model is set after all checks, so it carries every message even when success is
            // false.
            jsr.model = hb;
            return true;
        }

        /// <summary>
        /// Checks only that the named user maps to a client-type account; the messages and the
        /// success flag come solely from FindUserClient.
        /// </summary>
        public bool CheckUserLogin(string CallerName, string UserName, WebUserCompany webUserCompany, JSResponse<HeartBeatModel> jsr)
        {
            HeartBeatModel hb = new HeartBeatModel();
            hb.message = new List<string>();
            jsr.success = true;


            FindUserClient(hb, UserName, webUserCompany, jsr);
            jsr.model = hb;
            return true;
        }

        // WebConfig setting heartbeat must == 1
        private void FindWebConfig(HeartBeatModel hb, JSResponse<HeartBeatModel> jsr)
        {
            AppSettingsStore settings = AppSettingsStore.Instance;
            try
            {
                // Only the exact string "1" passes; an empty value or any other value such as
                // "true" marks the response failed without adding an error entry.
                string webConfigValue = settings.GetSetting("heartbeat");

                if (webConfigValue == "1")
                {
                    hb.message.Add("I found the web config!");

                }
                else
                {
                    hb.message.Add("I could not find the web config  :(");
                    jsr.success = false;
                }
            }
            catch (Exception ex)
            {
                // Reaching here means reading the setting threw; the error list holds a fixed
                // label, the exception message and, if present, the inner exception message.
                jsr.success = false;
                List<string> err = new List<string> {"Failed to Find Web Config", ex.Message};
                if (ex.InnerException != null)
                    err.Add(ex.InnerException.Message);
                jsr.error.Add("Web Config Error", err);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.CRITICAL,
                    message = "Check HeartBeat Failure",
                    ex = ex,
                    username = "Unknown"
                });
            }
        }

        // Find a real, existing database
        private void FindDatabase(HeartBeatModel hb, JSResponse<HeartBeatModel> jsr, List<WebUserCompany> webUserCompanyList = null)
        {
            // CallerName stays empty and is passed as the web user id for every company lookup.
            string CallerName = "";
            ManageUserViewModels Manger = new ManageUserViewModels();
            // Tracks the company being checked so the outer error message can name it.
            var hostName = "";
            try
            {
                foreach (WebUserCompany userCompany in webUserCompanyList)
                {
                    hostName = userCompany.companyHostName;
                    // Each company has its own try, so one unreachable database adds a failure
                    // message and the loop goes on to the next company.
                    try
                    {
                        UserViewModel uvm = Manger.GetUserViewModelByWebUserId(CallerName, userCompany.companyHostName,false, userCompany);

                        IManageContactClientPortalViewModel contactClientPortalManger =
                            new ManageContactClientPortalViewModel();
                        // Fetching the first contact is the probe: a non-null dictionary counts as
                        // a working database, and null counts as not found.
                        Dictionary<string, string> testContact =
                            contactClientPortalManger.GetContactClientPortalViewModelFirstContact(uvm);

                        if (testContact != null)
                        {
                            hb.message.Add("I found the database for " + userCompany.companyHostName + "!");
                        
                        }
                        else
                        {
                            hb.message.Add("I could not find the database for " + userCompany.companyHostName + " :(");
                            jsr.success = false;
                        }
                    }
                    // if this bombs, it is a bad database connection
                    catch
                    {
                        // This catch adds no jsr.error entry and writes no log, so a per-company
                        // failure shows only as a message and a false success.
                        hb.message.Add("I could not find the database for " + userCompany.companyHostName + " :(");
                        jsr.success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers anything thrown outside the per-company block, including
                // iterating the list. hostName then holds the last company reached, or is empty if
                // none was reached.
                jsr.success = false;
                List<string> err = new List<string>();
                err.Add("Failed to Find Database for " + hostName + ".");
                err.Add(ex.Message);
                if (ex.InnerException != null)
                    err.Add(ex.InnerException.Message);
                jsr.error.Add("Find DB Error", err);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.CRITICAL,
                    message = "Check HeartBeat Failure",
                    ex = ex,
                    username = "Unknown"
                });
            }

        }

        // Check AbacusLibrary.DB_IsDataEncrypted (with a real path)
        private void FindAbacusComDLL(HeartBeatModel hb, JSResponse<HeartBeatModel> jsr)
        {
            try
            {
                string stkey = "heartbeat@mail.example";
                ManageUserViewModels mvm = new ManageUserViewModels();
                IManageContactClientPortalViewModel contactClientPortalManger =
                    new ManageContactClientPortalViewModel();

                // The probe opens a library instance on a fixed data file and calls
                // DB_IsDataEncrypted. Only a token whose text is exactly True or False counts as
                // the library being present.
                AbacusLibrary abacusLibrary = new AbacusLibrary("C:\\Abacus\\V23\\Data01\\abacus.add", stkey);
                JToken jt = abacusLibrary.DB_IsDataEncrypted();

                if (jt.ToString() == "True" || jt.ToString() == "False")
                {
                    hb.message.Add("I found the LorraTia DLL!");                   
                }
                else
                {
                    hb.message.Add("I could not find the LorraTia DLL!  :(");
                    jsr.success = false;
                }
            }
            catch (Exception ex)
            {
                // Failures here are filed under the AbacusComDLL Error key, although the messages
                // name the LorraTia DLL.
                jsr.success = false;
                List<string> err = new List<string>();
                err.Add("Failed to Find the LorraTia DLL!");
                err.Add(ex.Message);
                if (ex.InnerException != null)
                    err.Add(ex.InnerException.Message);
                jsr.error.Add("AbacusComDLL Error", err);

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.CRITICAL,
                    message = "Check HeartBeat Failure",
                    ex = ex,
                    username = "Unknown"
                });
            }
        }

        //see if user client exists
        private void FindUserClient(HeartBeatModel hb, string webUserID, WebUserCompany webUserCompany, JSResponse<HeartBeatModel> jsr)
        {
            ManageUserViewModels mvm = new ManageUserViewModels();
            // A null company gives a null host name, which is passed to the user lookup unchanged.
            string hostName = webUserCompany == null ? null : webUserCompany.companyHostName;
            UserViewModel uvm = null;
         
            try
            {
                // uvm is assigned inside the try, so the catch can tell whether the user lookup
                // itself failed.
                uvm = mvm.GetUserViewModelByWebUserId(webUserID, hostName, true, webUserCompany);
                
                IManageUserClients mcc = new ManageUserClients();
                UserClientModel userClient = mcc.GetUserClientByLogin(uvm);

                // A missing client returns early, so the type check below never sees null.
                if (userClient == null)
                {
                    hb.message.Add("I could not find the User Client!  :(");
                    jsr.success = false;
                    return;
                }
               
                // The comparison is exact and case-sensitive; any other user type is reported the
                // same way as a missing client.
                if (userClient.calcUserType == "UserClient")
                {
                    hb.message.Add("I found the User Client!");
                }    
                else
                {
                    hb.message.Add("I could not find the User Client!  :(");
                    jsr.success = false;
                }
            }
            catch (Exception ex)
            {
                jsr.success = false;
                List<string> err = new List<string>();
                err.Add("Failed to Find the User Client!");
                err.Add(ex.Message);
                if (ex.InnerException != null)
                    err.Add(ex.InnerException.Message);
                jsr.error.Add("Find User Client Error", err);

                // A null uvm means the user lookup threw, so the logger level falls back to the
                // level of a default LogValue.
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.CRITICAL,
                    logLevelOfLogger = uvm != null ? uvm.logLevel : new LogValue().logLevelOfLogger,
                    message = "Check HeartBeat Failure",
                    ex = ex,
                    username = "Unknown"
                });
            }
        }

        // was CompanyNameExists.cs
        public bool CheckCompanyDBExists(string hostname, JSResponse<HeartBeatModel> jsr, WebUserCompany webUserCompany = null)
        {
            // Unlike the other entry points, this returns the verdict directly as well as through
            // jsr.success.
            HeartBeatModel hb = new HeartBeatModel();
            hb.message = new List<string>();             
            jsr.success = true;

            // A minimal UserViewModel, with a fixed user id and an empty company, gives
            // ProcessCompanyInfo objects to fill for the given hostname.
            UserViewModel uvm = new UserViewModel();
            WebUser user = new WebUser();
            user.webUserID = "HeartBeatDBCheck";
            uvm.user = user;
            uvm.userCompany = new WebUserCompany();

            ManageUserViewModels umvm = new ManageUserViewModels();
            try
            {
                umvm.ProcessCompanyInfo(uvm, "HeartBeatDBCheck", hostname, webUserCompany);
                // A TimeZone that is still null after ProcessCompanyInfo is the not-found signal.
                if (uvm.userCompany.TimeZone == null)
                {
                    hb.message.Add("I could not find the Company Database!  :(");
                    jsr.success = false;
                    jsr.model = hb;
                    return false;
                }
                else
                {
                    hb.message.Add("I found the Company Database!");
                    jsr.model = hb;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // On an exception jsr.model is left unset, unlike the two normal paths.
                jsr.success = false;
                List<string> err = new List<string>();
                err.Add("Failed to Find the Company Database!");
                err.Add(ex.Message);
                if (ex.InnerException != null)
                    err.Add(ex.InnerException.Message);
                jsr.error.Add("Find User Company Database", err);

                LorraTia.Common.Logger log = LorraTia.Common.Logger.Instance;
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.CRITICAL,
                    message = "Check CompanyDB Exists Failure",
                    ex = ex,
                    username = hostname
                });
                return false;

            }

        }
    }
}
