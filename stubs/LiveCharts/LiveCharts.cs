// Stand-in for the LiveCharts core assembly (charting library, not served). Compile-only: the
// chart values collection and the tooltip selection mode the project's charts name.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public interface IChartValues : System.Collections.IList { }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues { }

    public class SeriesCollection : ObservableCollection<object> { }

    public enum TooltipSelectionMode
    {
        Auto,
        OnlySender,
        SharedXValues,
        SharedYValues,
        SharedXInSeries,
        SharedYInSeries
    }
}
