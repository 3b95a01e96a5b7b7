/*
 * WPF view used by the schedule preview. If loading its XAML throws, the error is shown in a
 * message box instead of being thrown, so the hosting control still gets an instance.
 */
using LantaDor.Models.RecurringPayments;
using LiveCharts;
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ZalsaLix.APX.UI
{
    /// <summary>
    /// Interaction logic for PaymentScheduleUserControl.xaml
    /// </summary>
    public partial class PaymentScheduleUserControl : UserControl
    {

        public PaymentScheduleUserControl()
        {

            try
            {
                InitializeComponent();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }
    }
}
