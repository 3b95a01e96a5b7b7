/*
 * User control that catches any exception from loading its XAML and shows the message, instead of
 * letting the constructor throw.
 */
using LantaDor.Constants;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LantaDor.UI
{
    public partial class PaymentScheduleUserControl : UserControl
    {
        public PaymentScheduleUserControl()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
           
        }
    }
}
