// Stand-in for the LiveCharts.Wpf assembly (WPF charting controls, not served). Compile-only: WPF
// does not run here; the pie chart, its series and the tooltip contract the project's XAML names.
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LiveCharts.Wpf
{
    [ContentProperty(nameof(Series))]
    public class PieChart : UserControl
    {
        public SeriesCollection Series { get; set; } = new SeriesCollection();
    }

    public class PieSeries : Control
    {
        public IChartValues Values { get; set; }
        public string Title { get; set; }
    }

    public class TooltipData { }

    public interface IChartTooltip : INotifyPropertyChanged
    {
        TooltipData Data { get; set; }
        TooltipSelectionMode? SelectionMode { get; set; }
    }
}
