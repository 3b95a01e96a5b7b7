/*
 * Brings local PayNow transaction rows in line with APX. UpdatePaymentRequestStatuses loads the
 * active rows, asks APX for each row's status and stores any changed status that is not a paid
 * one. ProcessNewSuccessfulPayments loads the active rows for the last 90 days, fetches APX's
 * successful payments for the same window, and marks the matching rows with the success status.
 * Both entry points reuse the same two instance fields, so each run replaces what the previous run
 * left there, and the steps inside each entry point must run in the order shown.
 */
using LantaDor;
using LantaDor.Constants;
using LantaDor.Models.PayNow;
using APX_Service.Core.Constants;
using APX_Service.Core.Models;
using APX_Service.Interfaces;
using APX_Service.Repository.Interfaces;
using APX_Service.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using LantaDor.Common.Enums;
using Unity;
using IAuthentication = APX_Service.Interfaces.IAuthentication;

namespace APX_Service.Objects.APX
{
    public class ProcessPayNow : IProcessPayNow
    {
        private readonly IPayNowNew _payNow;
        private readonly IAuthentication _authentication;
        private readonly IPayNowRepository _payNowRepository;
        private readonly ILog _log;
        /// <summary>
        /// Keyed by the response object; filled anew by each run from that run's active rows.
        /// </summary>
        private Dictionary<PaymentStatusResponse, PayNowTransaction> _paymentStatuses = new Dictionary<PaymentStatusResponse, PayNowTransaction>();
        /// <summary>
        /// Rows loaded by the latest GetActivePayNowTransactions call; every later step works from
        /// this list.
        /// </summary>
        private List<PayNowTransaction> _payNowTransactionsToProcess = new List<PayNowTransaction>();

        public ProcessPayNow(IPayNowNew payNow, IPayNowRepository payNowRepository, IUnityContainer container, ILog log)
        {
            _payNow = payNow;
            // Resolved by the same default-version name as in Authenticate, so Url and Token come
            // from that shared settings object.
            _authentication = container.Resolve<IAuthentication>($"Authentication{default(ApxVersion)}");
            _payNowRepository = payNowRepository;
            _log = log;
        }

        public void UpdatePaymentRequestStatuses()
        {
            // Each step reads the field the step before it filled, so the order cannot change.
            GetActivePayNowTransactions();
            GetPaymentsStatuses();
            UpdatePaymentStatusesInDb();
        }

        public void ProcessNewSuccessfulPayments()
        {
            var startDate = DateTime.Today.AddDays(-90);
            // The date strings use the MM/dd/yyyy form for the repository, while the APX call
            // further on uses yyyy-MM-dd.
            GetActivePayNowTransactions(startDate: startDate.ToString("MM/dd/yyyy"), endDate: DateTime.Today.ToString("MM/dd/yyyy"));
            GetNewSuccessfulPayments();
        }

        private void GetActivePayNowTransactions(string startDate = "", string endDate = "")
        {
            try
            {
                _payNowTransactionsToProcess.Clear();
                // Only whether startDate is empty matters here; the dates sent to the repository
                // are recomputed as 90 days ago through today. If the repository throws, the list
                // has already been cleared, so the later steps process nothing.
                _payNowTransactionsToProcess = startDate == "" ? _payNowRepository.GetActivePayNowTransactions() :
                                                _payNowRepository.GetActivePayNowTransactions(DateTime.Today.AddDays(-90).ToString("MM/dd/yyyy"),
                                                DateTime.Today.ToString("MM/dd/yyyy"));

                _log.Info($"Found {_payNowTransactionsToProcess.Count} active PayNow requests");
            }
            catch (Exception e)
            {
                _log.Error("Failed to get active PayNow requests from the database.", e);
            }
        }

        private void GetPaymentsStatuses()
        {
            // Cleared first so that statuses from an earlier run are never written again.
            _paymentStatuses.Clear();
            foreach (var transaction in _payNowTransactionsToProcess)
            {
                try
                {
                    var statusResponse = "";
                    // Stored token ids are trimmed before the call. On success statusResponse
                    // holds the JSON body, otherwise it holds the failure text.
                    if (_payNow.GetPaymentStatus(_authentication.Url, _authentication.Token, transaction.PayNowTokenId.Trim(), ref statusResponse))
                    {
                        
                        var status = GetPaymentStatus(statusResponse);
                        // Deserializing the JSON literal null gives null, and such a response is
                        // skipped.
                        if (status != null)
                        {
                            _paymentStatuses.Add(status, transaction);
                        }
                    }
                    else
                    {
                        ApxUtils.HandleApiCallFailure(statusResponse, $"Failed to get Status from api for PayNowTransaction with PayNowTokenId = {transaction.PayNowTokenId};.", _log);
                    }
                }
                catch (Exception e)
                {
                    // One failing transaction is logged and the loop moves on to the next.
                    _log.Error($"Failed to get Status from api for PayNowTransaction with PayNowTokenId = {transaction.PayNowTokenId}", e);
                }
            }
        }

        private void UpdatePaymentStatusesInDb()
        {
            foreach (var item in _paymentStatuses)
            {
                var paymentStatus = item.Key;
                var transaction = item.Value;

                // A row is written only when the mapped APX status differs from its local status
                // and is not "PaidSuccessfully"; paid rows are left to the successful-payments
                // path.
                if (transaction.LocalStatus != (int)LantaDor.Constants.ConstantValues.PayNowStatus_Map[paymentStatus.Status]  &&
                    paymentStatus.Status != "PaidSuccessfully")
                {
                    int newStatus = (int)LantaDor.Constants.ConstantValues.PayNowStatus_Map[paymentStatus.Status];
                    try
                    {
                        if (_payNowRepository.UpdatePayNowTransaction(transaction.ID, newStatus,
                            paymentStatus.TransactionHistoryId))
                        {
                            _log.Info($"Updated Status of PayNowTransaction with PayNowTokenId = {transaction.PayNowTokenId}; New Status = {newStatus} - {paymentStatus.Status}");
                        }
                        else
                        {
                            _log.Error($"Failed to update Status for PayNowTransaction with PayNowTokenId = {transaction.PayNowTokenId}; " +
                                $"New Status = {newStatus} - {paymentStatus.Status}");
                        }
                    }
                    catch (Exception e2)
                    {
                        _log.Error($"Failed to update Status for PayNowTransaction with PayNowTokenId = {transaction.PayNowTokenId}; " +
                            $"New Status = {newStatus} - {paymentStatus.Status}", e2);
                    }
                }
            }
        }

        /// <summary>
        /// Lists APX's successful payments over the same 90 days that bounded the active rows.
        /// </summary>
        private void GetNewSuccessfulPayments()
        {
            try
            {
                var response = "";
                if (_payNow.GetSuccessfulPayments(_authentication.Url, _authentication.Token, DateTime.Today.AddDays
                    (-90).ToString("yyyy-MM-dd"), DateTime.Today.ToString("yyyy-MM-dd"),
                    ref response))
                {
                    // Only payments whose id equals a trimmed local token id are kept. For
                    // example, a stored "ABC " matches an APX "ABC", but a payment with no active
                    // local row is dropped.
                    var newSuccessfulPayments = JsonConvert.DeserializeObject<List<PaymentStatusResponse>>(response)
                        .Where(x => _payNowTransactionsToProcess.Any(y => y.PayNowTokenId.Trim() == x.PayNowTokenId)).ToList();

                    AddNewSuccessfulPayments(newSuccessfulPayments);
                }
                else
                {
                    ApxUtils.HandleApiCallFailure(response, "Failed to get successful payments from APX api.", _log, true);
                }
            }
            catch (Exception e)
            {
                // Unlike the other steps, failures here are rethrown, so
                // ProcessNewSuccessfulPayments can throw to its caller.
                throw new Exception("Failed to get successful payments from api.", e);
            }
        }

        private void AddNewSuccessfulPayments(List<PaymentStatusResponse> newSuccessfulPayments)
        {
            // This value is logged as LocalStatus.PayNow_Success.
            var successStatusId = 7;

            foreach (var payment in newSuccessfulPayments)
            {
                // The filter in GetNewSuccessfulPayments ensures a match exists, so this does not
                // fall back to the default ID of 0. If there are duplicate tokens, the first row
                // wins.
                var payNowTransactionId = _payNowTransactionsToProcess.Where(x => x.PayNowTokenId.Trim() == payment.PayNowTokenId)
                    .Select(x => x.ID).FirstOrDefault();
                try
                {
                    if (_payNowRepository.UpdatePayNowTransaction(payNowTransactionId, successStatusId,
                        payment.TransactionHistoryId, payment.ReceiptEmailJson.PaymentDate))
                    {
                        _log.Info($"Updated Status of PayNowTransaction with PayNowTokenId = {payment.PayNowTokenId}; New Status = {successStatusId} - {LocalStatus.PayNow_Success}; " +
                            $"TransactionHistoryId = {payment.TransactionHistoryId}");
                    }
                    else
                    {
                        _log.Error($"Failed to update Status for PayNowTransaction with PayNowTokenId = {payment.PayNowTokenId}; " +
                            $"New Status = {successStatusId} - {LocalStatus.PayNow_Success}; TransactionHistoryId = {payment.TransactionHistoryId}");
                    }
                }
                catch (Exception e2)
                {
                    _log.Error($"Failed to update Status for PayNowTransaction with PayNowTokenId = {payment.PayNowTokenId}; " +
                        $"New Status = {successStatusId} - {LocalStatus.PayNow_Success}; TransactionHistoryId = {payment.TransactionHistoryId}", e2);
                }
            }
        }

        /// <summary>
        /// Virtual, so a subclass can replace how the status JSON is parsed.
        /// </summary>
        protected virtual PaymentStatusResponse GetPaymentStatus(string response)
        {
            return JsonConvert.DeserializeObject<PaymentStatusResponse>(response);
        }
    }
}
