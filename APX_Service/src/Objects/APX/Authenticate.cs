/*
 * Keeps the APX access token current: RefreshToken asks the APX library to renew the stored token,
 * and CreateToken asks it for a brand-new one from the customer, firm, machine and application
 * identifiers. Both read their inputs from the shared IAuthentication object, write the new token
 * and its time back to that object and to system setup, and turn every failure into a log entry
 * instead of an exception. GetToken hands both to Retry.Do, RefreshToken as a lambda that reports
 * success as a bool and CreateToken as the other action.
 */
using System;
using APX_Service.Core.Constants;
using APX_Service.Interfaces;
using APX_Service.Repository.Interfaces;
using APX_Service.Utils;
using LantaDor;
using TelbeFen.Common;
using LantaDor.Common;
using Unity;

namespace APX_Service.Objects.APX
{
    public class Authenticate : IAuthenticate
    {
        private readonly LantaDor.IAuthentication _apxAuthentication;
        private readonly ISystemSetupRepository _systemSetupRepository;
        private readonly APX_Service.Interfaces.IAuthentication _authentication;
        private ILog _log;

        public Authenticate(LantaDor.IAuthentication apxAuthentication, ISystemSetupRepository systemSetupRepository, IUnityContainer container, ILog log)
        {
            _apxAuthentication = apxAuthentication;
            _systemSetupRepository = systemSetupRepository;
            // The registration name is built from the default value of ApxVersion, not from a
            // configured version, so this resolves the same named IAuthentication registration
            // that ProcessPayNow uses.
            _authentication = container.Resolve<APX_Service.Interfaces.IAuthentication>($"Authentication{default(ApxVersion)}");
            _log = log;
        }

        public void GetToken()
        {
            // RefreshToken's bool result is the only success signal Retry.Do receives, since both
            // methods swallow their exceptions.
            Retry.Do(() => RefreshToken(), CreateToken);
        }

        public bool RefreshToken()
        {
            try
            {
                string error = "";
                // On success the library returns the new token through the ref string, so the
                // variable named error holds the token on that path and the failure text on the
                // other.
                if (_apxAuthentication.RefreshToken(_authentication.Url, _authentication.Token, ref error))
                {
                    _authentication.Token = error;
                    // Local time, not UTC.
                    _authentication.TokenDate = DateTime.Now;
                    // Persisting under the "APX" key keeps the saved setup row in step with the
                    // in-memory token.
                    _systemSetupRepository.UpdateApxToken("APX", _authentication.Token);
                    _log.Info("Refreshed token.");
                    return true;
                }
                else
                {
                    ApxUtils.HandleApiCallFailure(error, "Failed to refresh token.", _log);
                    return false;
                }
            }
            catch (Exception e)
            {
                _log.Error($"Failed to refresh token.", e);
                // Returning false rather than rethrowing lets the caller fall back to creating a
                // token.
                return false;
            }
        }

        public void CreateToken()
        {
            string error = "";
            try
            {
                // Unlike a refresh, this needs no existing token, only the identifiers loaded into
                // the shared object.
                if (_apxAuthentication.CreateToken(_authentication.Url, _authentication.CustomerId, _authentication.FirmName, _authentication.MachineId,
                    _authentication.ApplicationId, ref error))
                {
                    // As in RefreshToken, the ref string carries the token when the call succeeds.
                    _authentication.Token = error;
                    _authentication.TokenDate = DateTime.Now;
                    _systemSetupRepository.UpdateApxToken("APX", _authentication.Token);
                    _log.Info("Got new token.");
                }
                else
                {
                    ApxUtils.HandleApiCallFailure(error, "Failed to create token.", _log);
                }
            }
            catch (Exception e)
            {
                // The exception stops here, so callers of CreateToken never see it.
                _log.Error($"Failed to get token.", e);
            }
        }
    }
}
