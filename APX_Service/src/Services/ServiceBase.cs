/*
 * Base for the timed services: it stores their shared dependencies and offers token refresh,
 * last-run bookkeeping and timer creation. The constructor does not set _authenticate, so a
 * subclass must assign it before RefreshToken is called. UpdateLastRan logs failures instead of
 * throwing, so bookkeeping cannot end a run.
 */
using System;
using APX_Service.Core.Constants;
using APX_Service.Core.Models;
using APX_Service.Interfaces;
using APX_Service.Repository.Interfaces;
using APX_Service.Utils;
using Unity;

namespace APX_Service.Services
{
    public class ServiceBase
    {
        protected readonly ILawsysiniRepository _lawsysiniRepository;
        protected readonly IUnityContainer _container;
        protected readonly SystemInfo _systemInfo;
        /// <summary>
        /// This is null until a subclass assigns it.
        /// </summary>
        protected IAuthenticate _authenticate;
        protected readonly ILog _log;
        /// <summary>
        /// Set and cleared by subclasses to skip overlapping runs.
        /// </summary>
        protected bool _running;

        public ServiceBase(ILawsysiniRepository lawsysiniRepository, SystemInfo systemInfo, IUnityContainer container, ILog log)
        {
            _lawsysiniRepository = lawsysiniRepository;
            _systemInfo = systemInfo;
            _container = container;
            _log = log;
        }

        protected void RefreshToken()
        {
            _log.Info("Refreshing token.");
            // Whatever GetToken lets through stops the second log line and goes to the caller.
            _authenticate.GetToken();
            _log.Info("Refreshed token successfully.");
        }

        protected void UpdateLastRan(string key, string value)
        {
            try
            {
                // A false result from the repository and a thrown exception are both only logged.
                if (!_lawsysiniRepository.Update(key, value))
                {
                    _log.Error($"Failed to update lawsysini for {key}.");
                }
            }
            catch (Exception e)
            {
                _log.Error($"Failed to update lawsysini for {key}.", e);
            }
        }

        protected TimerUtil GetTimer(int time, Action action, TimeInterval? interval = null)
        {
            // The interval decides which TimerUtil constructor is used.
            if (interval != null)
            {
                return new TimerUtil(time, (TimeInterval)interval, action, () => Abort());
            }

            return new TimerUtil(time, action, () => Abort());
        }

        /// <summary>
        /// Always returns false; it is the callback handed to each TimerUtil.
        /// </summary>
        protected bool Abort()
        {
            return false;
        }
    }
}
