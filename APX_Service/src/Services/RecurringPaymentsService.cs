/*
 * Runs recurring-payment processing once when initialized and again on each tick of a timer. A
 * _running flag from the base class makes any call that arrives while a run is in progress return
 * at once. A successful run records today's date in lawsysini. An AuthorizationException triggers
 * a token refresh through the base class, while any other exception is only logged.
 */
using System;
using APX_Service.Core.Constants;
using APX_Service.Core.Models;
using APX_Service.Interfaces;
using APX_Service.Objects;
using APX_Service.Repository.Interfaces;
using APX_Service.Utils;
using Unity;

namespace APX_Service.Services
{
    public class RecurringPaymentsService : ServiceBase
    {
        private IProcessRecurringPayments _recurringPayments;
        private TimerUtil _trigger;

        public RecurringPaymentsService(ILawsysiniRepository lawsysiniRepository, SystemInfo systemInfo, IUnityContainer container, ILog log)
            : base(lawsysiniRepository, systemInfo, container, log)
        {
            // These two use the configured ApxVersion to pick named registrations. The base
            // class's RefreshToken needs _authenticate to be set here.
            _recurringPayments = _container.Resolve<IProcessRecurringPayments>($"RecurringPayments{systemInfo.ApxVersion}");
            _authenticate = _container.Resolve<IAuthenticate>($"Authenticate{systemInfo.ApxVersion}");
        }

        public void Initialize()
        {
            _log.Info("Recurring Payments|Initilizing");
            // The first run happens right away, before the timer is created.
            Process();
            // No interval is passed, so GetTimer uses the TimerUtil constructor without a
            // TimeInterval.
            _trigger = GetTimer(3, () =>
            {
                Process();
            });
        }

        private void Process()
        {
            // The flag is a plain bool that is checked and then set.
            if (_running)
            {
                return;
            }

            _log.Info("Recurring Payments|Process Recurring Payments triggered.");
            _running = true;

            try
            {
                _recurringPayments.Process();
                // This is reached only if Process returned without throwing, so a failed run
                // leaves the last-success date unchanged.
                UpdateLastRan("RecurringPaymentsLastSuccess", DateTime.Today.ToShortDateString() ?? "");
            }
            catch (AuthorizationException e)
            {
                _log.Error("Recurring Payments|Process Recurring Payments failed.", e);
                // The refresh runs while _running is still true. After it, control passes the
                // finally block and reaches the completion log, while other exceptions return
                // before that log.
                RefreshToken();
            }
            catch (Exception e)
            {
                _log.Error("Recurring Payments|Process Recurring Payments failed.", e);
                return;
            }
            finally
            {
                // This resets the flag on every path, including when RefreshToken throws.
                _running = false;
            }

            _log.Info("Recurring Payments|Process Recurring Payments completed successfully.");
        }
    }
}
