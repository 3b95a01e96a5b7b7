/*
 * A COM-visible WinForms control hosts a WPF schedule preview that shows counts, the occurrence
 * day and a received/remaining chart. Initialiaze gets the schedule status and fills the text
 * fields and chart series, then binds the status object as DataContext. A false service result or
 * any exception goes to HandleFailure, which swaps the preview section for an error message.
 * HidePreview hides the whole hosted control, and a later successful Initialiaze makes it visible
 * again.
 */
using ZalsaLix.APX.UI;
using LantaDor;
using LantaDor.Common;
using LantaDor.Models.RecurringPayments;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace SyvoLio
{
    [ProgId("SyvoLio.RecurringPaymentPreview")]
    [ComVisible(true)]
    [Guid("b52fcc71-7f00-4e29-97dc-f28e16f9e9e2")]
    public partial class RecurringPaymentPreview : UserControl, IRecurringPaymentPreview
    {
        private readonly PaymentScheduleUserControl _wpfUserControl;
        public GetPaymentScheduleStatusDto _scheduleStatus;

        public RecurringPaymentPreview()
        {
            InitializeComponent();
            _wpfUserControl = new PaymentScheduleUserControl();
            // Each series starts with a single zero value, so the chart has data to draw before
            // Initialiaze runs.
            _wpfUserControl.receivedSeries.Values = new LiveCharts.ChartValues<double> { 0 };
            _wpfUserControl.remainingSeries.Values = new LiveCharts.ChartValues<double> { 0 };

            ZalsaLix.UI.Common.UIUtils.AddChildControl(this, _wpfUserControl);
        }



        public bool Initialiaze(string aPXURL, string token, string paymentMethod, string description, string scheduleId)
        {
            try
            {

                var pay = new RecurringPayments();
                string response = "";
                if (pay.GetScheduleStatus(aPXURL, token, scheduleId, ref response))
                {
                    _scheduleStatus = JsonConvert.DeserializeObject<GetPaymentScheduleStatusDto>(response);
                    _scheduleStatus.PaymentMethod = paymentMethod;
                    _scheduleStatus.Description = description;

                    _wpfUserControl.OccurrDay.Text = _scheduleStatus.PaymentSchedule.GetOcurranceDayString();
                    _wpfUserControl.SuccessfulPaymentsCount.Text = _scheduleStatus.Status.SuccessfulPaymentsCount.ToString();
                    _wpfUserControl.NumberOfPayments.Text = _scheduleStatus.Status.NumberOfPayments.ToString();

                    // Amounts are divided by 100 as doubles: paid 12345 shows as 123.45. Remaining
                    // is total minus paid before the division, so 20000 total gives 76.55.
                    _wpfUserControl.receivedSeries.Values = new LiveCharts.ChartValues<double> { { _scheduleStatus.Status.TotalAmountPaid / 100d } };
                    _wpfUserControl.remainingSeries.Values = new LiveCharts.ChartValues<double> { { (_scheduleStatus.Status.TotalAmount - _scheduleStatus.Status.TotalAmountPaid) / 100d } };

                    _wpfUserControl.DataContext = _scheduleStatus;
                }
                else
                {
                    var errorResp = JsonConvert.DeserializeObject<ErrorResponse>(response);
                    // Only an empty DisplayMessage falls back to Message; a null DisplayMessage is
                    // not equal to "" and is passed on as it is.
                    var failureMessage = errorResp.DisplayMessage == "" ? errorResp.Message : errorResp.DisplayMessage;

                    HandleFailure(failureMessage);

                    return false;
                }

                // Reached only on the success path, which undoes an earlier HidePreview.
                _wpfUserControl.Visibility = Visibility.Visible;
                return true;
            }
            catch (Exception exc)
            {
                HandleFailure(exc.Message);
                return false;
            }
        }

        public void HidePreview()
        {
            _wpfUserControl.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Writes the error into the Error label, collapses Preview and shows Failed. Nothing in
        /// this class sets those two sections back.
        /// </summary>
        private void HandleFailure(string error)
        {
            _wpfUserControl.Error.Content = "Error: " + error;
            _wpfUserControl.Preview.Visibility = Visibility.Collapsed;
            _wpfUserControl.Failed.Visibility = Visibility.Visible;
        }
    }
}
