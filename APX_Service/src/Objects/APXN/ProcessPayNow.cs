/*
 * Tracks the APXN PayNow requests stored locally. Both public methods first reload the active
 * PayNow transactions for the APXN version into a field. UpdatePaymentRequestStatuses then marks
 * as expired those whose expiry date has passed. ProcessNewSuccessfulPayments fetches the
 * merchant's successful payments from the API and sets each matching local transaction to Pending
 * with its transaction id, date and surcharge. It then flags that payment as synced on the remote
 * side. The transaction list is the state shared between steps, so each public call works on the
 * set loaded by that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APX_Service.Core.Models;
using APX_Service.Interfaces;
using APX_Service.Repository.Interfaces;
using APX_Service.Utils;
using Newtonsoft.Json;
using LantaDor.APXN;
using LantaDor.APXN.Models.PayNow;
using LantaDor.Common.Enums;
using APX_Service.Core.Constants;
using Unity;

namespace APX_Service.Objects.APXN
{
    public class ProcessPayNow : IProcessPayNow
    {
        private readonly IPayNow _payNow;
        private readonly IPayNowRepository _payNowRepository;
        private readonly IAuthentication _authentication;
        private readonly ILog _log;

        /// <summary>
        /// Filled only by GetPaymentsStatuses, keyed by the deserialized status response with the
        /// transaction as the value.
        /// </summary>
        private Dictionary<StatusResponse, PayNowTransaction> _paymentStatuses = new Dictionary<StatusResponse, PayNowTransaction>();
        /// <summary>
        /// Replaced on every public call and read by the step that follows.
        /// </summary>
        private List<PayNowTransaction> _payNowTransactionsToProcess = new List<PayNowTransaction>();

        public ProcessPayNow(IPayNow payNow, IPayNowRepository payNowRepository, IUnityContainer container, ILog log)
        {
            _payNow = payNow;
            _authentication = container.Resolve<IAuthentication>($"Authentication{ApxVersion.APXN}");
            _payNowRepository = payNowRepository;
            _log = log;
        }

        public void UpdatePaymentRequestStatuses()
        {
            GetActivePayNowTransactions();
            UpdatePaymentStatusesInDb();
        }

        public void ProcessNewSuccessfulPayments()
        {
            GetActivePayNowTransactions();
            GetNewSuccessfulPayments();
        }

        private void GetActivePayNowTransactions()
        {
            try
            {
                // Clearing before the load means that if the repository throws, the list stays
                // empty and the next step processes nothing rather than the previous call's
                // transactions.
                _payNowTransactionsToProcess.Clear();
                _payNowTransactionsToProcess = _payNowRepository.GetActivePayNowTransactions(ConstantValues.Versions[ApxVersion.APXN]);

                _log.Info($"Found {_payNowTransactionsToProcess.Count} active PayNow requests");
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the public method still runs its second
                // step, on the empty list.
                _log.Error("Failed to get active PayNow requests from the database.", e);
            }
        }
        /// <summary>
        /// Asks the API for each transaction's status by trimmed PayNowTokenId and records each
        /// successful lookup; a failed call is handled and the loop moves to the next transaction.
        /// </summary>
        private void GetPaymentsStatuses()
        {
            foreach (PayNowTransaction transaction in _payNowTransactionsToProcess)
            {
                string responseData = "";

                if (_payNow.GetPayNowStatus(_authentication.Url, _authentication.Token, transaction.PayNowTokenId.Trim(), ref responseData))
                {
                    _paymentStatuses.Add(GetStatusRespose(responseData), transaction);
                    _log.Info($"Got PayNow status for PayNowTokenId = {transaction.PayNowTokenId};");
                }
                else
                {
                    ApxUtils.HandleApiCallFailure(responseData,
                        $"Failed to get Status from api for PayNowTransaction with PayNowTokenId = {transaction.PayNowTokenId}", _log);
                }
            }
        }
        
        private void UpdatePaymentStatusesInDb()
        {
            foreach (PayNowTransaction transaction in _payNowTransactionsToProcess)
            {
                // Compares against today's date at midnight, so a transaction expiring on day N is
                // expired from day N+1 on, even if ExpiryDate carries a time of day.
                if (DateTime.Today > transaction.ExpiryDate)
                {
                    int newStatus = (int)LocalStatus.Expired;
                    var newStatusName = ((LocalStatus)newStatus).ToString();
                    
                    try
                    {
                        // Expiry carries no transaction id, date or surcharge, so empty strings
                        // and 0 are passed for them.
                        if (_payNowRepository.UpdatePayNowTransaction(transaction.ID, newStatus, "", "", 0))
                        {
                            _log.Info($"Updated Status of PayNowTransaction with PayNowTokenId = {transaction.PayNowTokenId}; New Status = {newStatus} - {newStatusName}");
                        }
                        else
                        {
                            _log.Error($"Failed to update Status of PayNowTransaction with PayNowTokenId = {transaction.PayNowTokenId}; New Status = {newStatus} - {newStatusName}");
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Error($"Failed to update Status of PayNowTransaction with PayNowTokenId = {transaction.PayNowTokenId}; New Status = {newStatus} - {newStatusName}", e);
                    }
                }
            }
        }

        private void GetNewSuccessfulPayments()
        {
            string responseData = "";

            // One call returns the merchant's successful payments, not one per transaction;
            // matching them to local rows happens in UpdateSuccessfulPaymentStatusesInDb.
            if (_payNow.GetSuccessfulPayments(_authentication.Url, _authentication.Token, _authentication.MerchantId,
                ref responseData))
            {
                // A JSON null body makes GetPayments throw, and this method has no catch, so that
                // exception reaches the public caller.
                var newSuccessfulPayments = GetPayments(responseData);
                
                _log.Info($"Found {newSuccessfulPayments.Count} new PayNow payments");

                UpdateSuccessfulPaymentStatusesInDb(newSuccessfulPayments);
            }
            else
            {
                ApxUtils.HandleApiCallFailure(responseData, "Failed to get successful payments from APX api.", _log, true);
            }
        }

        private void UpdateSuccessfulPaymentStatusesInDb(List<Payment> newSuccessfulPayments)
        {
            // Every payment in the list is written with Pending as its new status.
            int newStatus = (int)LocalStatus.Pending;

            foreach (Payment payment in newSuccessfulPayments)
            {
                // Only the local token is trimmed. With no match FirstOrDefault yields 0, and the
                // update is still attempted with id 0.
                int id = (from x in _payNowTransactionsToProcess
                    where x.PayNowTokenId.Trim() == payment.PayNowTokenId
                    select x.ID).FirstOrDefault();
             
                try
                {
                    // Keeps only the date part, in the current culture's short pattern; an
                    // unparsable CreatedDate throws and is logged for this payment only.
                    var date = Convert.ToDateTime(payment.CreatedDate).ToShortDateString();
                    
                    if (_payNowRepository.UpdatePayNowTransaction(id, newStatus, payment.TransactionId, date,
                        payment.SurchargeFee))
                    {
                        _log.Info($"Updated Status of PayNowTransaction with PayNowTokenId = {payment.PayNowTokenId}; " +
                                  $"New Status = {newStatus} - {LocalStatus.Pending}; " +
                                  $"TransactionHistoryId = {payment.TransactionId}");

                        // The synced flag is set only after the local row is updated, so a failed
                        // update leaves the remote payment unflagged.
                        SetPaymentSyncedFlag(payment.TransactionId);
                    }
                    else
                    {
                        _log.Error($"Failed to update Status for PayNowTransaction with PayNowTokenId = {payment.PayNowTokenId}; " +
                                   $"New Status = {newStatus} - {LocalStatus.Pending}; " +
                                   $"TransactionHistoryId = {payment.TransactionId}");
                    }
                }
                catch (Exception e)
                {
                    _log.Error($"Failed to update Status for PayNowTransaction with PayNowTokenId = {payment.PayNowTokenId}; " +
                               $"New Status = {newStatus} - {LocalStatus.Pending}; " +
                               $"TransactionHistoryId = {payment.TransactionId}", e);
                }
            }
        }
        /// <summary>
        /// Catches its own errors, so a failed flag call is not logged as a failed status update by
        /// the caller.
        /// </summary>
        private void SetPaymentSyncedFlag(string transactionId)
        {
            try
            {
                string response = "";
                if (_payNow.SetPaymentSyncedFlag(_authentication.Url, _authentication.Token, _authentication.MerchantId,
                    transactionId, ref response))
                {
                    _log.Info($"Set payment synced flag. TransactionHistoryId: {transactionId}");
                }
                else
                {
                    ApxUtils.HandleApiCallFailure(response, $"Failed to set payment synced flag for TransactionHistoryId: {transactionId}", _log);
                }
            }
            catch (Exception e)
            {
                _log.Error($"Failed to set payment synced flag for TransactionHistoryId: {transactionId}", e);
            }
        }

        /// <summary>
        /// Virtual so a subclass can replace the JSON parsing of the status response.
        /// </summary>
        protected virtual StatusResponse GetStatusRespose(string response)
        {
            return JsonConvert.DeserializeObject<StatusResponse>(response);
        }

        /// <summary>
        /// ToList copies the deserialized list; a null result makes it throw ArgumentNullException.
        /// </summary>
        protected virtual List<Payment> GetPayments(string response)
        {
            return JsonConvert.DeserializeObject<List<Payment>>(response).ToList();
        }
    }
}
