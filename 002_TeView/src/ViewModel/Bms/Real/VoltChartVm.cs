/*
 * Keeps the cell volts in one ChartValues collection that the chart's single column series uses,
 * so refilling Volts redraws the chart without touching the series. BIDD refreshes the volts and
 * their max, min and spread, BDD refreshes the balancing list, and Clear resets both to "-" with
 * an empty chart.
 */
using System.Linq;
using LiveCharts;
using LiveCharts.Wpf;
using BrariZa.Ptcl;
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Bms.Real
{
    /// <summary>
    /// The cell volts (mV, as the packs send them) as columns on the chart the view hands over, with
    /// the highest, lowest and spread, and the cells BmsData reports balancing.
    /// </summary>
    public class VoltChartVm : BaseViewModel
    {
        public VoltChartVm()
        {
            Volts = new ChartValues<double>();
            Clear();
        }

        /// <summary>
        /// Volts raises no change of its own. The series keeps the collection it was given when the
        /// chart was set, so Volts is filled in place rather than replaced.
        /// </summary>
        public ChartValues<double> Volts { get; set; }

        public string MaxVolt { get => Get<string>(); set => Set(value); }
        public string MinVolt { get => Get<string>(); set => Set(value); }
        public string DiffVolt { get => Get<string>(); set => Set(value); }
        public string Balance { get => Get<string>(); set => Set(value); }

        private CartesianChart _chart;
        public CartesianChart CartesianChart
        {
            get => _chart;
            set
            {
                _chart = value;
                if (_chart != null)
                {
                    _chart.Series.Clear();
                    _chart.Series.Add(new ColumnSeries { Values = Volts });
                }
            }
        }

        public BmsVoltsData BIDD
        {
            get => Get<BmsVoltsData>();
            set
            {
                Set(value);
                if (value == null || value.Volt == null)
                {
                    return;
                }
                // Zero volts are cells the pack doesn't have, as in the recorder's rows.
                var cells = value.Volt.Where(v => v != 0).ToList();
                Volts.Clear();
                foreach (int v in cells)
                {
                    Volts.Add(v);
                }
                // When every cell is zero, the chart is emptied but the old max, min and spread
                // are kept.
                if (cells.Count > 0)
                {
                    MaxVolt = cells.Max().ToString();
                    MinVolt = cells.Min().ToString();
                    // Example: cells 3301, 3315 and 3290 give max 3315, min 3290 and spread 25.
                    DiffVolt = (cells.Max() - cells.Min()).ToString();
                }
            }
        }

        public BmsData BDD
        {
            get => Get<BmsData>();
            set
            {
                Set(value);
                if (value == null || value.BalanceStatus == null)
                {
                    return;
                }
                // Cells are numbered from 1, so BalanceStatus { 0, 1, 0, 1 } gives "2,4". With no
                // cell balancing, Balance becomes the empty string rather than "-".
                var cells = Enumerable.Range(0, value.BalanceStatus.Length).Where(i => value.BalanceStatus[i] == 1).Select(i => (i + 1).ToString());
                Balance = string.Join(",", cells);
            }
        }

        public void Clear()
        {
            Volts.Clear();
            MaxVolt = "-";
            MinVolt = "-";
            DiffVolt = "-";
            Balance = "-";
        }
    }
}
