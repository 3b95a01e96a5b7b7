/*
 * WPF legend used as a LiveCharts tooltip; through IChartTooltip the chart supplies Data and
 * SelectionMode. Received, Remaining and those properties are plain auto-properties, and their
 * setters do not raise PropertyChanged.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System.ComponentModel;
using System.Windows.Controls;

namespace ZalsaLix.APX.UI.UserControls
{
    /// <summary>
    /// Interaction logic for ChartLegend.xaml
    /// </summary>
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
