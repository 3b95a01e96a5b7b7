/*
 * Keeps one process-wide cache of user view models, keyed by user id, company id and host name, so
 * repeated requests avoid reloading them. The get method first lets the lazy purge run, then loads
 * through ManageUserViewModels on a miss or forced reset and stores the model with a one-day
 * expiry. The other public methods only read, clear or alter what is already cached. Expiry is
 * enforced only by the purge, which runs at most once every two days, so a stale entry is still
 * served until then.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Validate;
using AMFunctions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.Setting.Service
{
    internal class SavedItems<T>
    {
        public Dictionary<string, SavedItem<T>> savedItems = new Dictionary<string, SavedItem<T>>();
    }

    /// <summary>
    /// Pairs a cached model with the absolute time after which the purge may drop it; reads never
    /// look at expiry.
    /// </summary>
    internal class SavedItem<T>
    {
        public T model;
        public DateTime expiry;
    }

    public sealed class MemoryCache
    {
        Logger log = Logger.Instance;

        /// <summary>
        /// The first purge cannot happen until two days after the singleton is built, and each
        /// purge pushes this forward another two days.
        /// </summary>
        private DateTime purgeVariablesDate = DateTime.Now.AddDays(2);

        /// <summary>
        /// Keys look like "UserViewModelByWebUserId|u1|c1|OnPremise": user id, company id, then
        /// host name. Concurrent web requests read, load and remove entries at the same time, so
        /// the dictionary is a concurrent one.
        /// </summary>
        private ConcurrentDictionary<string, SavedItem<UserViewModel>> userViewModelByWebUserId = new ConcurrentDictionary<string, SavedItem<UserViewModel>>();

        private static readonly MemoryCache instance = new MemoryCache();

        /// <summary>
        /// An explicit static constructor keeps the type from being marked beforefieldinit, so the
        /// instance field is initialized no earlier than the first use of the type.
        /// </summary>
        static MemoryCache()
        {
        }

        private MemoryCache()
        {
        }

        public static MemoryCache Instance
        {
            get
            {
                return instance;
            }
        }


        /// <summary>
        /// Returns one single-entry dictionary per cache key. Only the user is deep-copied for
        /// masking; restrictions, company, authorization and application are placed into the new
        /// view model as they are.
        /// </summary>
        public List<Dictionary<string, UserViewModel>> AllUVMs()
        {
            var retVal = new List<Dictionary<string, UserViewModel>>();
            foreach (KeyValuePair<string, SavedItem<UserViewModel>> pair in userViewModelByWebUserId)
            {
                Dictionary<string, UserViewModel> tmp = new Dictionary<string, UserViewModel>();
                // Masks the password on a copy of the user, so the cached model keeps its own.
                var model = pair.Value.model;
                var user = ObjectUtils.DeepCopy(model.user);
                user.webPassword = "*****";
                tmp.Add(pair.Key, new UserViewModel { user = user, restrictions = model.restrictions, userCompany = model.userCompany, userAuthorization = model.userAuthorization, application = model.application, logLevel = model.logLevel });

                retVal.Add(tmp);
            }

            return retVal;
        }

        /// <summary>
        /// Removes the entries for every host name of one user and company. The trailing bar keeps
        /// company c1 from matching c10: "...|u1|c1|" is not contained in "...|u1|c10|OnPremise".
        /// Any exception during the search or removal yields false.
        /// </summary>
        public bool resetCache(string webUserID, string companyId)
        {
            try
            {
                var searchKey = $"UserViewModelByWebUserId|{webUserID}|{companyId}|";
                // Matches are copied into an array first and removed after the search.
                var itemsToRemove = userViewModelByWebUserId.Where(f => f.Key.Contains(searchKey)).ToArray();

                foreach (var item in itemsToRemove)
                    userViewModelByWebUserId.TryRemove(item.Key, out _);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public UserViewModel getUserViewModelByWebUserId(string webUserID, string companyId, bool resetCache = false, WebUserCompany passedInWebUserCompany = null)
        {
            // The purge runs before the lookup, so an entry purged here is reloaded below within
            // the same call.
            purgeCheck(webUserID);

            // Without a company object, the host part of the key is "OnPremise". A call with no
            // company and a call whose company has a different host name therefore use separate
            // entries.
            var companyHostName = passedInWebUserCompany == null ? "OnPremise" : passedInWebUserCompany.companyHostName;

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG3,
                message = "UserViewModelByWebUserId called from MemoryCache",
                username = webUserID
            });

            // A true resetCache forces a reload even on a hit, and the new model replaces the old
            // entry with a fresh one-day expiry.
            if (((userViewModelByWebUserId == null) || !userViewModelByWebUserId.ContainsKey($"UserViewModelByWebUserId|{webUserID}|{companyId}|{companyHostName}")) || resetCache)
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG3,
                    message = "UserViewModelByWebUserId being pulled from DB"
                });
                IManageUserViewModels manageUserViewModel = new ManageUserViewModels();
                UserViewModel uvm = manageUserViewModel.GetUserViewModelByWebUserId(webUserID, companyId, false, passedInWebUserCompany);
                DateTime expireTime = DateTime.Now.AddDays(1);

                // A null from the loader is returned without being cached, so the listing and
                // the log-level change never meet a null model and the next call loads again.
                if (uvm == null)
                    return null;
                userViewModelByWebUserId[$"UserViewModelByWebUserId|{webUserID}|{companyId}|{companyHostName}"] = new SavedItem<UserViewModel> { model = uvm, expiry = expireTime };
            }

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG3,
                message = "UserViewModelByWebUserId being pulled from Memory",
                username = webUserID
            });

            return userViewModelByWebUserId[$"UserViewModelByWebUserId|{webUserID}|{companyId}|{companyHostName}"].model;
        }

        /// <summary>
        /// Never loads; a miss returns null. On a hit the cached model object is changed in place,
        /// so every caller already holding it sees the new log level, and the entry's expiry stays
        /// as it was.
        /// </summary>
        public UserViewModel getUserViewModelByWebUserId_updateLogLevel(string webUserId, string companyId, LogLevel logLevel, WebUserCompany passedInWebUserCompany  = null)
        {
            var companyHostName = passedInWebUserCompany == null ? "OnPremise" : passedInWebUserCompany.companyHostName;

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG3,
                message = "getUserViewModelByWebUserId_updateLogLevel called from MemoryCache",
                username = webUserId
            });

            if ((userViewModelByWebUserId == null)
                    || !userViewModelByWebUserId.ContainsKey($"UserViewModelByWebUserId|{webUserId}|{companyId}|{companyHostName}"))
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG3,
                    message = "Error: getUserViewModelByWebUserId_updateLogLevel: UVM record not found in memory cache."
                });

                return null;
            }

            DateTime expireTime = DateTime.Now.AddDays(1);

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG3,
                message = "getUserViewModelByWebUserId_updateLogLevel being updated from Memory",
                username = webUserId
            });
            userViewModelByWebUserId[$"UserViewModelByWebUserId|{webUserId}|{companyId}|{companyHostName}"].model.logLevel = logLevel;

            return userViewModelByWebUserId[$"UserViewModelByWebUserId|{webUserId}|{companyId}|{companyHostName}"].model;

        }

        private void purgeCheck(string webUserID)
        {
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG3,
                message = $"Checking if its time to Purge Memory Cache.  Next purge: {purgeVariablesDate}",
                username = webUserID
            });
            DateTime rightNow = DateTime.Now;
            // Example: with the singleton built and an entry stored at day 0, the entry expires at
            // day 1 but the purge date is day 2. The entry therefore stays readable until the
            // first get after day 2 removes it.
            if (DateTime.Compare(rightNow, purgeVariablesDate) > 0)
            {
                var itemsToRemove = userViewModelByWebUserId.Where(f => DateTime.Compare(rightNow, f.Value.expiry) > 0).ToArray();
                foreach (var item in itemsToRemove)
                    userViewModelByWebUserId.TryRemove(item.Key, out _);

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG3,
                    message = $"Purging Memory Cache",
                    username = webUserID
                });

                purgeVariablesDate = DateTime.Now.AddDays(2);
            }
        }

        /// <summary>
        /// Serializes the whole cache into a JSON token tree and masks every webPassword property
        /// at any depth in that tree, so the cached objects keep their own passwords. The result is
        /// logged as one line at DEBUG3.
        /// </summary>
        private void DumpMemCacheToLog(string webUserID)
        {
            string msg = "";
            var cacheJson = JToken.FromObject(userViewModelByWebUserId);
            var container = cacheJson as JContainer;
            if (container != null)
            {
                // The matches are listed first because setting Value replaces tokens inside the
                // tree being walked.
                foreach (var passwordProperty in container.Descendants().OfType<JProperty>().Where(p => p.Name == "webPassword").ToList())
                    passwordProperty.Value = "*****";
            }
            msg = "MemCache userViewModelByWebUserId: " + cacheJson.ToString(Formatting.None);

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG3,
                message = msg,
                username = webUserID
            });
        }
    }
}
