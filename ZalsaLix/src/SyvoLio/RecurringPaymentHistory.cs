/*
 * A COM-visible WinForms control hosts a WPF control and fills it with a recurring payment
 * schedule's totals and a list of its payments. Initialiaze asks the RecurringPayments service for
 * the schedule status, then for successful, failed, failing and pending payments. It deserializes
 * each JSON reply and adds the rows, tagged with their status, to one shared PaymentHistory. The
 * WPF control's DataContext is set only after every call has run. The constructor creates both the
 * hosted control and the history object that Initialiaze fills.
 */
using ZalsaLix.APX.UI;
using LantaDor;
using LantaDor.Models.RecurringPayments;
using LantaDor.UI;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace SyvoLio
{
    [ProgId("SyvoLio.RecurringPaymentHistory")]
    [ComVisible(true)]
    [Guid("830c8a06-56f6-4157-b8f4-87f5fed9d8b6")]
    public partial class RecurringPaymentHistory : UserControl, IRecurringPaymentHistory
    {
        private readonly RecurringPaymentHistoryUserControl _wpfUserControl;
        private readonly PaymentHistory _paymentHistory;

        public RecurringPaymentHistory()
        {
            InitializeComponent();
            _wpfUserControl = new RecurringPaymentHistoryUserControl();
            _paymentHistory = new PaymentHistory();
            ZalsaLix.UI.Common.UIUtils.AddChildControl(this, _wpfUserControl);
        }
        /// <summary>
        /// Returns true whenever no exception is thrown, even if some service calls return false;
        /// such a call only skips its group of rows. An exception, such as a failed
        /// deserialization, shows its message and returns false, and any rows already added stay in
        /// _paymentHistory. A second call adds to the same list again.
        /// </summary>
        public bool Initialiaze(string aPXURL, string token, int merchantProfileId, string scheduleId)
        {
            try
            {
                // The one response string is passed by ref to all five calls, and each block reads
                // it only when its own call returned true.
                string response = "";


                var pay = new RecurringPayments();
                if (pay.GetScheduleStatus(aPXURL, token, scheduleId, ref response))
                {
                    var scheduleStatus = JsonConvert.DeserializeObject<GetPaymentScheduleStatusDto>(response);
                    _paymentHistory.SetAmounts(scheduleStatus.Status);
                }

                if (pay.GetScheduleSuccessfulPayments(aPXURL, token, scheduleId, ref response))
                {

                    var payments = JsonConvert.DeserializeObject<GetPaymentsDto>(response);
                    payments.Payments.ForEach(x =>
                    {
                        // Successful rows use PaymentDate, while the failed, failing and pending
                        // groups use ScheduledPaymentDate; both are stored as text through
                        // ToString.
                        _paymentHistory.Payments.Add(new PaymentStatusDto(x.PaymentDate.ToString(), x.PaymentAmount, PaymentStatus.Successful));
                    });
                }

                if (pay.GetScheduleFailedPayments(aPXURL, token, merchantProfileId, scheduleId, ref response))
                {
                    var payments = JsonConvert.DeserializeObject<GetPaymentsDto>(response);
                    payments.Payments.ForEach(x =>
                    {
                        _paymentHistory.Payments.Add(new PaymentStatusDto(x.ScheduledPaymentDate.ToString(), x.PaymentAmount, PaymentStatus.Failed));
                    });

                }

                if (pay.GetScheduleFailingPayments(aPXURL, token, merchantProfileId, scheduleId, ref response))
                {
                    var payments = JsonConvert.DeserializeObject<GetPaymentsDto>(response);
                    payments.Payments.ForEach(x =>
                    {
                        _paymentHistory.Payments.Add(new PaymentStatusDto(x.ScheduledPaymentDate.ToString(), x.PaymentAmount, PaymentStatus.Failing));
                    });
                }

                if (pay.GetSchedulePendingPayments(aPXURL, token, merchantProfileId, scheduleId, ref response))
                {
                    var payments = JsonConvert.DeserializeObject<GetPaymentsDto>(response);
                    payments.Payments.ForEach(x =>
                    {
                        _paymentHistory.Payments.Add(new PaymentStatusDto(x.ScheduledPaymentDate.ToString(), x.PaymentAmount, PaymentStatus.Pending));
                    });
                }
                // Set last so the view is bound to the filled object; rows appear in group order
                // (successful, failed, failing, pending), not sorted by date.
                _wpfUserControl.DataContext = _paymentHistory;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }
    }
    /// <summary>
    /// Data bound by the WPF history view. Remaining is computed on each read: for example, Total
    /// 50000 and Received 20000 give 30000.
    /// </summary>
    public class PaymentHistory
    {
        public int Total { get; set; }
        public int Received { get; set; }
        public int Remaining => Total - Received;
        public System.Collections.Generic.List<PaymentStatusDto> Payments { get; set; } = new System.Collections.Generic.List<PaymentStatusDto>();

        /// <summary>
        /// If the status call returned false, this is never called, so Total and Received stay 0
        /// and Remaining is 0.
        /// </summary>
        public void SetAmounts(PaymentScheduleStatus status)
        {
            Total = status.TotalAmount;
            Received = status.TotalAmountPaid;
        }
    }
}
