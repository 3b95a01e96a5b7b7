/*
 * Runs the two PayNow jobs on timers: one updates payment request statuses, and the other
 * processes new successful payments. Both jobs go through the IProcessPayNow implementation chosen
 * by ApxVersion. They share the _running flag, so a tick that arrives while either job is running
 * returns without doing anything. A successful run records today's date under its own last-success
 * key. An AuthorizationException makes the job call RefreshToken.
 */
using System;
using APX_Service.Core.Constants;
using APX_Service.Core.Models;
using APX_Service.Interfaces;
using APX_Service.Objects;
using APX_Service.Objects.APX;
using APX_Service.Repository.Interfaces;
using APX_Service.Utils;
using Unity;
using Unity.Resolution;

namespace APX_Service.Services
{
    public class PayNowService : ServiceBase
    {
        private TimerUtil _triggerProcessNewSuccessfulPayments;
        private TimerUtil _triggerUpdateStatuses;
        private readonly IProcessPayNow _processPayNow;

        public PayNowService(
            ILawsysiniRepository lawsysiniRepository,
            SystemInfo systemInfo,
            IUnityContainer container,
            ILog log) : base(lawsysiniRepository, systemInfo, container, log)
        {
            // The version must already be set in the shared SystemInfo when this object is
            // constructed. APXService resolves this class only after setup has stored it.
            _processPayNow = _container.Resolve<IProcessPayNow>("PayNow" + systemInfo.ApxVersion.ToString());
            _authenticate = _container.Resolve<IAuthenticate>("Authenticate" + systemInfo.ApxVersion.ToString());
        }

        public void Initialize()
        {
            _log.Info("PayNow|Initilizing");

            // Only the APX version updates statuses at once on start; APXN waits for the first
            // two-minute tick.
            if (_systemInfo.ApxVersion == ApxVersion.APX)
            {
                UpdatePaymentRequestStatuses();
            }

            // This runs right after the status update, whose finally block has already cleared
            // _running, so the call isn't skipped.
            ProcessNewSuccessfulPayments();

            // Status updates repeat every 2 minutes and payment processing every 15. When ticks
            // coincide, whichever arrives second is skipped until its next tick.
            _triggerUpdateStatuses = GetTimer(2, UpdatePaymentRequestStatuses, TimeInterval.Minutes);
            _triggerProcessNewSuccessfulPayments = GetTimer(15, ProcessNewSuccessfulPayments, TimeInterval.Minutes);
        }

        void UpdatePaymentRequestStatuses()
        {
            if (_running) { return; }
            _log.Info("PayNow|UpdatePaymentRequestStatuses triggered.");
            _running = true;

            try
            {
                _processPayNow.UpdatePaymentRequestStatuses();
                // This is reached only if processing didn't throw. The stored value is today's
                // date in short form, so several runs in one day leave the same value.
                UpdateLastRan("PayNowUpdateStatusLastSuccess", DateTime.Today.ToShortDateString());
            }
            catch (Objects.AuthorizationException e)
            {
                _log.Error("PayNow|UpdatePaymentRequestStatuses failed.", e);
                RefreshToken();
            }
            catch (Exception e)
            {
                _log.Error("PayNow|UpdatePaymentRequestStatuses failed.", e);
                // It returns without the success log, but finally still clears _running.
                return;
            }
            finally
            {
                _running = false;
            }            

            _log.Info("PayNow|UpdatePaymentRequestStatuses completed successfully.");
        }

        void ProcessNewSuccessfulPayments()
        {
            if (_running) { return; }
            _log.Info("PayNow|ProcessNewSuccessfulPayments triggered.");
            _running = true;

            try
            {
                _processPayNow.ProcessNewSuccessfulPayments();
                UpdateLastRan("PayNowGetPaymentsLastSuccess", DateTime.Today.ToShortDateString());
            }
            catch (Objects.AuthorizationException e)
            {
                _log.Error("PayNow|ProcessNewSuccessfulPayments failed.", e);
                RefreshToken();
            }
            catch (Exception e)
            {
                _log.Error("PayNow|ProcessNewSuccessfulPayments failed.", e);
                return;
            }
            finally
            {
                _running = false;
            }            

            _log.Info("PayNow|ProcessNewSuccessfulPayments completed successfully.");
        }
    }
}
