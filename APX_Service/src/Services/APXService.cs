/*
 * This is the top-level service object. On start it reads connection settings from the registry,
 * records the machine name and checks a database flag to decide whether to run. While the flag is
 * off it polls every minute. Once the flag is on, it loads system setup into the shared
 * SystemInfo, picks the version-specific authentication objects and starts whichever PayNow and
 * recurring-payment services are enabled. Hourly timers then exit the process when a restart flag
 * is set and start services whose flag turns on later, and a 15-day timer calls RefreshToken.
 * Setup must come before the services, because they resolve their processors from the ApxVersion
 * that setup stores.
 */
using APX_Service.Core.Constants;
using APX_Service.Core.Models;
using APX_Service.Core.Utils;
using APX_Service.DAL.Interfaces;
using APX_Service.Interfaces;
using APX_Service.Objects.Singletons;
using APX_Service.Repository;
using APX_Service.Repository.Interfaces;
using APX_Service.Utils;
using System;
using System.Linq;
using System.Reflection;
using Unity;
using Unity.Resolution;


namespace APX_Service.Services
{
    public class APXService : ServiceBase
    {
        private readonly SystemSetupRepository _systemSetupRepository;
        private RecurringPaymentsService _recurringPaymentsService;
        private readonly IConnectionInfo _connection;
        private IAuthentication _authentication;
        private PayNowService _payNowService;
        private TimerUtil _checkServices;
        private TimerUtil _refreshToken;
        private TimerUtil _checkForRestart;
        private TimerUtil _checkForEnable;

        /// <summary>
        /// This is a write-only switch driven by CheckForServiceEnabled. True stops the one-minute
        /// poll and runs Enable. False creates that poll only if it doesn't exist yet, so repeated
        /// false reads don't stack timers.
        /// </summary>
        public bool Enabled
        {
            set
            {
                if (value)
                {
                    _log.Info("Service is enabled.");
                    if (_checkForEnable != null)
                    {
                        _checkForEnable.Disable();
                    }

                    Enable();
                }
                else
                {
                    _log.Info("Service not enabled.");
                    if (_checkForEnable == null)
                    {
                        _checkForEnable = GetTimer(1, CheckForServiceEnabled, TimeInterval.Minutes);
                    }
                }

            }
        }

        /// <summary>
        /// The lawsysini repository, SystemInfo, container and log go to ServiceBase; only the
        /// setup repository and the connection info are kept here.
        /// </summary>
        public APXService(
            SystemSetupRepository systemSetupRepository, 
            ILawsysiniRepository lawsysiniRepository,
            IConnectionInfo connection,
            IUnityContainer container, 
            SystemInfo systemInfo,
            ILog log) : base(lawsysiniRepository, systemInfo, container, log)
        {
            _systemSetupRepository = systemSetupRepository;
            _connection = connection;
        }

        /// <summary>
        /// Every initialization failure is caught and only logged, so Topshelf still sees a started
        /// service. A failure before Enabled is assigned leaves the service idle with no timers.
        /// </summary>
        public void Start()
        {           
            try
            {
                Initialize();
            }
            catch (Exception e)
            {
                _log.Error("Failed to initialize service", e);
            }
        }

        void Initialize()
        {
            _log.Info("Initializing service.");

            string version = typeof(Program).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
            _log.Info("APX Service Version: " + version);

            // This runs before the lawsysini repository calls below, so the shared connection info
            // is filled first.
            SetupConnectionString();
            UpdateMachineName();
            CheckForServiceEnabled();
        }

        void Enable()
        {
            // Setup comes first because it stores ApxVersion in SystemInfo. PayNowService's
            // constructor reads that value to resolve its version-specific processor.
            SetupAthenticationAndSystemInfo();
            InitializeServices();

            _checkForRestart = GetTimer(1, CheckForRestartFlag, TimeInterval.Hours);
            _checkServices = GetTimer(1, CheckServicesEnabled, TimeInterval.Hours);
            _refreshToken = GetTimer(15, RefreshToken, TimeInterval.Days);
        }

        void InitializeServices()
        {
            // The null checks mean each service is resolved and initialized at most once, however
            // often CheckServicesEnabled runs.
            if (_systemInfo.PayNowEnabled && _payNowService == null)
            {
                _payNowService = _container.Resolve<PayNowService>();
                _payNowService.Initialize();
            }

            if (_systemInfo.RecurringPaymentsEnabled && _recurringPaymentsService == null)
            {
                _recurringPaymentsService = _container.Resolve<RecurringPaymentsService>();
                _recurringPaymentsService.Initialize();
            }
        }

        void CheckServicesEnabled()
        {
            try
            {
                // Only flags that are still false are re-read, so once a service is on it stays on
                // for the life of the process. PayNow is read from system setup and recurring
                // payments from the lawsysini value.
                if (!_systemInfo.PayNowEnabled)
                {
                    _systemInfo.PayNowEnabled =  _systemSetupRepository.GetPayNowEnabled();
                }

                if (!_systemInfo.RecurringPaymentsEnabled)
                {
                    _systemInfo.RecurringPaymentsEnabled = _lawsysiniRepository.GetValue<bool>("RecurringPaymentsEnabled");
                }

                InitializeServices();
            }
            catch(Exception e)
            {
                // The error is logged and swallowed, so a failed check simply waits for the next
                // hourly tick.
                _log.Error("CheckServicesEnabled failed.", e);
            }
        }

        void SetupConnectionString()
        {
            // DataDir and CID are stored plain in the registry, while Name is decrypted by
            // ReadRegistrySetting. Any missing value throws a RegistryException that ends
            // Initialize.
            _connection.DataDir = RegistryUtils.ReadRegistrySetting(RegistryUtils.RegistrySetting.DataDir);
            _connection.ClientNumber = RegistryUtils.ReadRegistrySetting(RegistryUtils.RegistrySetting.CID);
            _connection.BuildConnectionString(RegistryUtils.ReadRegistrySetting(RegistryUtils.RegistrySetting.Name));

            _log.Info("Data directory: " + _connection.DataDir);
        }

        void SetupAthenticationAndSystemInfo()
        {
            try
            {
                var systemSetup = _systemSetupRepository.GetSystemSetup();
                systemSetup.Validate();

                _systemInfo.DataDir = _connection.DataDir;
                _systemInfo.PayNowEnabled = systemSetup.PayNowEnabled;
                _systemInfo.OperatingDepositAccount = systemSetup.OperatingDepositAccount;
                _systemInfo.TrustDepositAccount = systemSetup.TrustDepositAccount;
                _systemInfo.RecurringPaymentsEnabled = _lawsysiniRepository.GetValue<bool>("RecurringPaymentsEnabled");

                // This maps the setup's CCProvider to an ApxVersion. A provider missing from the
                // map throws KeyNotFoundException, which the catch below wraps.
                _systemInfo.ApxVersion = ConstantValues.CCProvider_Map[systemSetup.CCProvider];

                _log.Info("APX Version: " + ConstantValues.Versions[_systemInfo.ApxVersion]);
                _log.Info($@"PayNow Enabled: {_systemInfo.PayNowEnabled}");
                _log.Info($@"Recurring Payments Enabled: {_systemInfo.RecurringPaymentsEnabled}");
                
                // The objects are resolved by name, for example "AuthenticationAPXN" when the
                // version is APXN, matching the registrations in Program.Configure.
                _authentication = _container.Resolve<IAuthentication>("Authentication" + _systemInfo.ApxVersion.ToString());
                _authenticate = _container.Resolve<IAuthenticate>("Authenticate" + _systemInfo.ApxVersion.ToString());

                _authentication.Initialize(systemSetup);
                // A MerchantId that isn't an integer leaves merchantId at 0, and 0 is what
                // ApxAuthentication receives.
                int.TryParse(_authentication.MerchantId, out var merchantId);
                _container.Resolve<ApxAuthentication>().MerchantId = merchantId;

                SetUrl();
            }
            catch (Exception e)
            {
                // Any setup failure is rethrown wrapped, so Enable stops before InitializeServices
                // and creates no timers.
                throw new Exception("Failed to get system setup info.", e);
            }
        }

        void SetUrl()
        {
            // This reads the URL key from the section named after the version, such as "APX", in
            // an ini file under DataDir\accounting.
            var url = IniFile.ReadValue(System.IO.Path.Combine(_systemInfo.DataDir, "accounting", "bolink.ini"), _systemInfo.ApxVersion.ToString(), "URL");
            // An empty value keeps the Url the authentication object already had.
            _authentication.Url = url == "" ? _authentication.Url : url;

            // Contains is case-sensitive, so only lowercase "dev", "stage" or "test" in the URL
            // triggers the CID override. A blank CID keeps the existing CustomerId.
            if (_authentication.Url.Contains("dev") || _authentication.Url.Contains("stage") || _authentication.Url.Contains("test"))
            {
                string cid = _lawsysiniRepository.GetValue<string>("CID");
                if (!string.IsNullOrWhiteSpace(cid))
                {
                    _authentication.CustomerId = cid;
                }
                
                _log.Info("CID: " + _authentication.CustomerId);
                _log.Info("*** Pointing to Test API ****");
            }
        }

        void UpdateMachineName()
        {
            var machineName = Environment.MachineName;

            _log.Info("Machine name: " + machineName);
            _lawsysiniRepository.Upsert("MachineName", machineName);
        }

        private void CheckForRestartFlag()
        {
            if (_lawsysiniRepository.GetValue<bool>("RestartService"))
            {
                _log.Info("Restart service flag detected. Restarting service ...");
                // The flag is cleared before exiting, so the next process start doesn't read it
                // and exit again at once.
                _lawsysiniRepository.Update("RestartService", false.ToString());
                Environment.Exit(0);                
            }
        }

        private void CheckForServiceEnabled()
        {
            _log.Info("Checking for service enabled flag.");
            // RestartService is read on every hourly call, and EnableService here on every call.
            // The Enabled setter then decides whether to start up or keep polling.
            Enabled = _lawsysiniRepository.GetValue<bool>("EnableService");
        }

        public void Stop()
        {
            // This only logs; the timers are not stopped here.
            _log.Info("Stopping service.");            
        }
    }
}
