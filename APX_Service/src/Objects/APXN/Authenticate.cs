/*
 * Requests a new APXN token and stores it both on the APXN authentication object and in the system
 * setup table. GetToken sends that object's Url and ApplicationId, so Initialize must have run on
 * it first. On success the raw response body becomes the token and TokenDate is set to local time.
 */
using System;
using APX_Service.Core.Constants;
using APX_Service.Core.Models;
using APX_Service.Repository.Interfaces;
using APX_Service.Utils;
using Newtonsoft.Json;
using Unity;

namespace APX_Service.Objects.APXN
{
    public class Authenticate : APX_Service.Interfaces.IAuthenticate
    {
        private readonly LantaDor.APXN.IAuthenticate _apxnAuthentication;
        private readonly ISystemSetupRepository _systemSetupRepository;
        private readonly APX_Service.Interfaces.IAuthentication _authentication;
        ILog _log;

        public Authenticate(LantaDor.APXN.IAuthenticate apxnAuthentication, ISystemSetupRepository systemSetupRepository, IUnityContainer container, ILog log)
        {
            _apxnAuthentication = apxnAuthentication;
            _systemSetupRepository = systemSetupRepository;
            // Resolved by the same name pattern as the other APXN classes; when the container
            // returns one shared instance, setting Token here changes what they send.
            _authentication = container.Resolve<APX_Service.Interfaces.IAuthentication>($"Authentication{ApxVersion.APXN}");
            _log = log;
        }

        public void GetToken()
        {
            string response = "";

            try
            {
                if (_apxnAuthentication.GetToken(_authentication.Url, _authentication.ApplicationId, ref response))
                {
                    _authentication.Token = response;
                    _authentication.TokenDate = DateTime.Now;

                    _systemSetupRepository.UpdateApxToken("APXN", _authentication.Token);

                    _log.Info("Got new token.");
                }
                else
                {
                    ApxUtils.HandleApiCallFailure(response, "Failed to get token.", _log);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so a failed call leaves the previous Token
                // and TokenDate in place.
                _log.Error("Failed to get token.", e);
            }
        }
    }
}
