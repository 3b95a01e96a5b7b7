/*
 * Mirrors remote recurring payment schedules and their successful payments into the local
 * database. Process first loads the stored schedules and fetches the merchant's schedules from the
 * API. It inserts the ones whose trimmed Identifier is not stored yet and writes the new status of
 * those whose status differs. It then loads the stored payments and, for each cached schedule with
 * status 0, fetches that schedule's successful payments and inserts those whose trimmed
 * TransactionHistoryId is new. The two list fields are the cache shared between these steps, so
 * the sync must run before the payment pass.
 */
using APX_Service.Core.Models;
using APX_Service.Interfaces;
using APX_Service.Repository.Interfaces;
using APX_Service.Utils;
using Newtonsoft.Json;
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using APX_Service.Core.Constants;
using LantaDor;
using LantaDor.Models.RecurringPayments;
using Unity;
using IAuthentication = APX_Service.Interfaces.IAuthentication;

namespace APX_Service.Objects.APX
{
    public class RecurringPaymentsProcessor : IProcessRecurringPayments
    {
        private readonly IRecurringPayments _recurringPayments;
        private readonly IPaymentScheduleRepository _paymentScheduleRepository;
        /// <summary>
        /// Cache of stored payments, reloaded at the start of each payment pass and used only to
        /// tell which remote payments are already stored.
        /// </summary>
        private List<RecurringPayment> _recurringPaymentsInDatabase { get; set; } = new List<RecurringPayment>();
        /// <summary>
        /// Cache of stored schedules, replaced on every sync and appended to as new schedules are
        /// inserted, so the payment pass also sees schedules added in the same run.
        /// </summary>
        private List<RecurringPaymentSchedule> _recurringPaymentSchedules { get; set; } = new List<RecurringPaymentSchedule>();
        private readonly IRecurringPaymentRepository _recurringPaymentRepository;
        private readonly IAuthentication _authentication;
        private readonly IMapper _mapper;
        ILog _log;

        public RecurringPaymentsProcessor(IRecurringPayments recurringPayments, IPaymentScheduleRepository paymentScheduleRepository,
            IRecurringPaymentRepository recurringPaymentRepository, IUnityContainer container, IMapper mapper, ILog log)
        {
            _recurringPayments = recurringPayments;
            _recurringPaymentRepository = recurringPaymentRepository;
            _paymentScheduleRepository = paymentScheduleRepository;
            // The authentication object is looked up by a name built from the APX version; its
            // Url, Token and MerchantId are read from it at each call rather than copied here.
            _authentication = container.Resolve<IAuthentication>($"Authentication{ApxVersion.APX}");
            _recurringPayments = new RecurringPayments();
            _mapper = mapper;
            _log = log;
        }

        /// <summary>
        /// Order matters: the sync replaces the schedule cache and adds new schedules to it, and
        /// the payment pass reads that cache.
        /// </summary>
        public void Process()
        {
            SyncLocalWithRemote();
            ProcessNewSuccessfulPayments();
        }

        private void SyncLocalWithRemote()
        {
            GetPaymentSchedulesFromDatabase();

            try
            {
                string response = "";
                // MerchantId is held as a string; Convert.ToInt32 throws on a non-numeric value,
                // which the catch below wraps as a sync failure.
                if (_recurringPayments.GetSchedules(_authentication.Url, _authentication.Token, Convert.ToInt32(_authentication.MerchantId), ref response))
                {
                    List<GetPaymentScheduleDto> schedules = JsonConvert.DeserializeObject<GetScheduleListResponse>(response).PaymentScheduleList;

                    // A remote schedule counts as missing when no cached schedule has the same
                    // Identifier after trimming both sides, so "A1 " and "A1" still match.
                    List<GetPaymentScheduleDto> missingSchedules = schedules.Where(x => !_recurringPaymentSchedules.Any(y => y.Identifier.Trim() == x.Identifier.Trim()))
                        .ToList();

                    if (missingSchedules.Count > 0)
                    {
                        AddMissingPaymentSchedulesToDatabase(missingSchedules);
                    }

                    // Matches by trimmed Identifier and keeps only pairs whose Status differs; a
                    // schedule equal on both is left untouched.
                    var schedulesWithChangedStatus = schedules.Where(x => _recurringPaymentSchedules
                        .Any(y => y.Identifier.Trim() == x.Identifier.Trim() && y.Status != x.Status)).ToList();

                    if (schedulesWithChangedStatus.Count > 0)
                    {
                        UpdateScheduleStatuses(schedulesWithChangedStatus);
                    }
                }
                else
                {
                    ApxUtils.HandleApiCallFailure(response, "Failed to get payment schedules from api.", _log);
                }
            }
            catch (Exception e)
            {
                // Failures inside the try, such as a malformed JSON body, are rethrown wrapped, so
                // Process stops before the payment pass. Per-schedule insert and update errors are
                // logged inside the helpers and do not reach here.
                throw new Exception("Failed to sync with remote.", e);
            }
        }


        private void ProcessNewSuccessfulPayments()
        {
            // Status 0 selects the schedules to poll. The query is deferred and runs over the
            // cache during the foreach, after the stored payments are loaded. Cached statuses are
            // the ones read from the database, since UpdateScheduleStatuses writes only to the
            // database.
            var validSchedules = _recurringPaymentSchedules.Where(x => x.Status == 0);
            GetPaymentsFromDatabase();

            try
            {
                foreach (var schedule in validSchedules)
                {
                    string response = "";
                    if (_recurringPayments.GetScheduleSuccessfulPayments(_authentication.Url, _authentication.Token,
                        schedule.Identifier, ref response))
                    {
                        // New payments are those whose trimmed TransactionHistoryId is not among
                        // the payments loaded at the start of this pass.
                        List<RecurringPaymentDto> newPayments =
                            JsonConvert.DeserializeObject<GetPaymentsDto>(response).Payments
                                .Where(x => !_recurringPaymentsInDatabase.Any(y =>
                                    y.TransactionHistoryId.Trim() == x.TransactionHistoryId.Trim()))
                                .ToList();

                        if (newPayments.Count > 0)
                        {
                            AddNewPaymentsToDatabase(newPayments, schedule);
                        }
                    }
                    else
                    {
                        ApxUtils.HandleApiCallFailure(response, "Failed to get payment schedules from api.", _log);
                    }
                }
            }
            catch (Exception e)
            {
                // The try wraps the whole loop, so an exception for one schedule, such as a bad
                // response body, skips all schedules after it.
                throw new Exception("Failed to process new payments.", e);
            }
        }

        
        /// <summary>
        /// Inserts each schedule on its own, logging and continuing on failure, so one bad
        /// ExternalId does not block the rest.
        /// </summary>
        private void AddMissingPaymentSchedulesToDatabase(List<GetPaymentScheduleDto> missingSchedules)
        {
            foreach (GetPaymentScheduleDto schedule in missingSchedules)
            {
                try
                {
                    // ExternalId carries JSON with escaped quotes; removing every backslash turns
                    // \"MatterNumber\" into "MatterNumber" so it parses as MatterInfo.
                    var info = JsonConvert.DeserializeObject<MatterInfo>(schedule.ExternalId.Replace("\\", ""));
                    RecurringPaymentSchedule dbSchedule = _mapper.Map<RecurringPaymentSchedule>(schedule);
                    // API amounts are scaled down by 100, and the double divisor keeps the
                    // fraction: 2500 is stored as 25.0 and 1999 as 19.99.
                    dbSchedule.TotalAmount = schedule.TotalAmount / 100d;
                    dbSchedule.PaymentAmount = schedule.PaymentAmount / 100d;
                    dbSchedule.MatterNumber = info.MatterNumber;
                    dbSchedule.CreatedBy = "System";
                    dbSchedule.CreatedDate = DateTime.Now;
                    dbSchedule.ModifiedBy = "System";
                    // ModifiedDate reuses CreatedDate so both hold the same instant instead of two
                    // separate DateTime.Now reads.
                    dbSchedule.ModifiedDate = dbSchedule.CreatedDate;


                    // Only a successful insert adds the schedule to the cache, which makes it
                    // eligible for the payment pass in this same run if its status is 0.
                    if (_paymentScheduleRepository.AddPaymentSchedule(dbSchedule))
                    {
                        _recurringPaymentSchedules.Add(dbSchedule);
                        _log.Info($"Added payment schedule to database. Id: {schedule.Identifier}" );
                    }
                    else
                    {
                        _log.Error($"Failed to add payment schedule to database. Id: {schedule.Identifier}");
                    }


                }
                catch (Exception e)
                {
                    _log.Error($"Failed to add payment schedule to database. Id: {schedule.Identifier}", e);
                }
            }
        }

        /// <summary>
        /// Each payment is inserted with its schedule and with the MatterInfo parsed from its own
        /// ScheduleExternalId; errors are logged per payment and the loop continues.
        /// </summary>
        private void AddNewPaymentsToDatabase(List<RecurringPaymentDto> newSuccessfulPayments, RecurringPaymentSchedule schedule)
        {

            foreach (RecurringPaymentDto payment in newSuccessfulPayments)
            {
                // Mapping happens outside the try, so a mapping exception escapes to the caller's
                // catch and ends the whole payment pass.
                RecurringPayment dbPayment = _mapper.Map<RecurringPayment>(payment);

                try
                {
                    var info = JsonConvert.DeserializeObject<MatterInfo>(payment.ScheduleExternalId.Replace("\\", ""));

                    if (_recurringPaymentRepository.AddRecurringPayment(dbPayment, schedule, info))
                    {
                        _log.Info("Added new successful payment to database. TransactionHistoryId: " + dbPayment.TransactionHistoryId);
                    }
                    else
                    {
                        _log.Error("Failed to add recurring payment to database. id: " + dbPayment.TransactionHistoryId);
                    }
                }
                catch (Exception e)
                {
                    _log.Error("Failed to add recurring payment to database. id: " + dbPayment.TransactionHistoryId, e);
                }
            }
        }

        /// <summary>
        /// Writes the remote status of each changed schedule by Identifier; failures are logged per
        /// schedule and the loop continues.
        /// </summary>
        private void UpdateScheduleStatuses(List<GetPaymentScheduleDto> paymentSchedules)
        {
            foreach (GetPaymentScheduleDto paymentSchedule in paymentSchedules)
            {
                try
                {
                    if (_paymentScheduleRepository.UpdatePaymentScheduleStatus(paymentSchedule.Identifier, paymentSchedule.Status))
                    {
                        _log.Error($"Updated Status of schedule. ScheduleIdentifier: {paymentSchedule.Identifier}; New Status:{paymentSchedule.Status}");
                    }
                    else
                    {
                        _log.Error("Failed to update Status of schedule. ScheduleIdentifier: " + paymentSchedule.Identifier);
                    }
                }
                catch (Exception e)
                {
                    _log.Error("Failed to update Status of schedule. ScheduleIdentifier: " + paymentSchedule.Identifier, e);
                }
            }
        }

        /// <summary>
        /// Replaces the cache reference with the repository result. A failure is rethrown wrapped
        /// and, since this runs before the sync's try, reaches Process's caller directly.
        /// </summary>
        private void GetPaymentSchedulesFromDatabase()
        {
            try
            {
                _recurringPaymentSchedules = _paymentScheduleRepository.GetPaymentSchedules();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to get payment schedules from the database.", e);
            }
        }

        /// <summary>
        /// Loaded once per pass, so payments inserted during the pass are not added to this cache.
        /// </summary>
        private void GetPaymentsFromDatabase()
        {
            try
            {
                _recurringPaymentsInDatabase = _recurringPaymentRepository.GetRecurringPayments();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to get recurring payments from the database.", e);
            }
        }
    }
}
