/*
 * WPF control that LiveCharts can use as a custom tooltip, through the Data and SelectionMode that
 * IChartTooltip requires. It also carries Received and Remaining counts, all as plain
 * auto-properties.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System.ComponentModel;
using System.Windows.Controls;

namespace LantaDor.APX.UI.UserControls
{
    public partial class ChartLegend : UserControl, IChartTooltip, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public int Received { get; set; }
        public int Remaining { get; set; }
        public TooltipData Data { get; set; }
        public TooltipSelectionMode? SelectionMode { get; set; }

        public ChartLegend()
        {
            InitializeComponent();
        }
    }
}
