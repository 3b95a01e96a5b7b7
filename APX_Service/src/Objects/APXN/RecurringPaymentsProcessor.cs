/*
 * Pulls successful recurring payments from the APX API and copies each one into the local
 * database. Process runs a single pass. The API response is parsed from JSON into a list of
 * Payment. Each payment is then inserted through the repository, with a deposit account chosen by
 * its trust flag. Only after a successful insert is the payment flagged as synced on the API side.
 * A failed fetch aborts the pass with an exception, while failures for a single payment are logged
 * and the loop moves on. Every API call reads Url, Token and MerchantId from the resolved
 * authentication object at the moment it is made, so those values must already be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APX_Service.Core.Constants;
using APX_Service.Core.Models;
using APX_Service.Interfaces;
using APX_Service.Repository.Interfaces;
using APX_Service.Utils;
using LantaDor.APXN;
using LantaDor.APXN.Models.RecurringPayments;
using Newtonsoft.Json;
using Unity;

namespace APX_Service.Objects.APXN
{
    public class RecurringPaymentsProcessor : IProcessRecurringPayments
    {
        private readonly IRecurringPaymentRepository _recurringPaymentRepository;
        private readonly IAuthentication _authentication;
        private readonly IRecurringPayments _recurringPayments;
        private readonly SystemInfo _systemInfo;
        private readonly ILog _log;

        public RecurringPaymentsProcessor(IRecurringPayments recurringPayments, IRecurringPaymentRepository recurringPaymentRepository, SystemInfo systemInfo, IUnityContainer container, ILog log)
        {
            _recurringPayments = recurringPayments;
            _recurringPaymentRepository = recurringPaymentRepository;
            // Resolved by the named key "Authentication" + ApxVersion.APXN; only the reference is
            // stored, so later changes to its properties are seen by each call.
            _authentication = container.Resolve<IAuthentication>("Authentication" + ApxVersion.APXN);
            _systemInfo = systemInfo;
            _log = log;
        }

        public void Process()
        {
            ProcessNewSuccessfulPayments();
        }

        private void ProcessNewSuccessfulPayments()
        {
            try
            {
                // Passed by ref: on success it holds the JSON body; on failure whatever the call
                // left in it goes to HandleApiCallFailure.
                var response = "";
                if (_recurringPayments.GetSuccessfulPayments(_authentication.Url, _authentication.Token, _authentication.MerchantId, ref response))
                {
                    var newSuccessfulPayments = GetPayments(response);

                    _log.Info(string.Format("Found {0} new recurring payments", newSuccessfulPayments.Count));

                    AddNewPaymentsToDatabase(newSuccessfulPayments);
                }
                else
                {
                    response.HandleApiCallFailure("Failed to get successful payments from APX.", _log);
                }
            }
            catch (Exception e)
            {
                // Catches fetch and parse errors and anything thrown by HandleApiCallFailure, and
                // wraps them so the caller sees the whole pass fail; per-payment errors never
                // reach here.
                throw new Exception("Failed to process new payments.", e);
            }
        }

        private void AddNewPaymentsToDatabase(List<Payment> newSuccessfulPayments)
        {
            foreach (var payment in newSuccessfulPayments)
            {
                try
                {
                    // Trust transactions go to TrustDepositAccount, every other payment to
                    // OperatingDepositAccount.
                    var accountToUse = payment.IsTrustTransaction ? _systemInfo.TrustDepositAccount : _systemInfo.OperatingDepositAccount;

                    var added = _recurringPaymentRepository.AddPayment(payment, accountToUse);

                    // A payment whose insert returns false or throws is never flagged as synced.
                    if (added)
                    {
                        _log.Info("Added new successful payment to database. TransactionHistoryId: " + payment.TransactionId);

                        SetPaymentSyncedFlag(payment.TransactionId);
                    }
                    else
                    {
                        _log.Error("Failed to add recurring payment to database. TransactionHistoryId: " + payment.TransactionId);
                    }
                }
                catch (Exception e)
                {
                    // Catching per payment keeps one bad payment from stopping the rest of the
                    // loop.
                    _log.Error("Failed to add recurring payment to database. TransactionHistoryId: " + payment.TransactionId, e);
                }
            }
        }

        private void SetPaymentSyncedFlag(string transactionId)
        {
            try
            {
                var response = "";
                // Failures here are only logged, so a payment already stored in the database can
                // stay unflagged on the API side.
                if (_recurringPayments.SetPaymentSyncedFlag(_authentication.Url, _authentication.Token, _authentication.MerchantId, transactionId, ref response))
                {
                    _log.Info("Set payment synced flag. TransactionHistoryId: " + transactionId);
                }
                else
                {
                    response.HandleApiCallFailure("Failed to set payment synced flag for TransactionHistoryId: " + transactionId, _log);
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to set payment synced flag for TransactionHistoryId: " + transactionId, e);
            }
        }

        protected virtual List<Payment> GetPayments(string response)
        {
            return JsonConvert.DeserializeObject<List<Payment>>(response).ToList();
        }
    }
}
