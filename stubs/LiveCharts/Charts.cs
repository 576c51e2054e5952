// Stand-in for the LiveCharts and LiveCharts.Wpf packages (no registry serves them): the chart
// values and the CartesianChart control with the members the program's views and view models use.
// It holds what it is given, hands its DataContext to its series and axes, and draws nothing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LiveCharts
{
    /// <summary>
    /// ChartValues here is a plain ObservableCollection; in LiveCharts it derives from
    /// NoisyCollection and implements IChartValues.
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>
    {
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>
    /// This control has no template and draws nothing, where the LiveCharts chart renders its
    /// series and axes.
    /// </summary>
    public class CartesianChart : Control
    {
        public CartesianChart()
        {
            DataContextChanged += (s, e) =>
            {
                foreach (FrameworkElement el in Series)
                {
                    el.DataContext = e.NewValue;
                }
                foreach (FrameworkElement el in AxisX)
                {
                    el.DataContext = e.NewValue;
                }
                foreach (FrameworkElement el in AxisY)
                {
                    el.DataContext = e.NewValue;
                }
            };
        }

        /// <summary>
        /// Series, AxisX and AxisY are get-only here; in LiveCharts they are dependency properties
        /// that can be replaced or bound.
        /// </summary>
        public SeriesCollection Series { get; } = new SeriesCollection();
        public AxesCollection AxisX { get; } = new AxesCollection();
        public AxesCollection AxisY { get; } = new AxesCollection();
    }

    public class SeriesCollection : Collection<Series>
    {
    }

    public class AxesCollection : Collection<Axis>
    {
    }

    public class Series : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(Series));
        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register("Values", typeof(IEnumerable), typeof(Series));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public IEnumerable Values { get => (IEnumerable)GetValue(ValuesProperty); set => SetValue(ValuesProperty, value); }
        /// <summary>
        /// ScalesYAt is a plain property here, so it can't be bound as the LiveCharts dependency
        /// property can.
        /// </summary>
        public int ScalesYAt { get; set; }
    }

    public class LineSeries : Series
    {
    }

    public class ColumnSeries : Series
    {
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(Axis));
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty LabelsProperty =
            DependencyProperty.Register("Labels", typeof(IList<string>), typeof(Axis));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public double MinValue { get => (double)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public double MaxValue { get => (double)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }
        public IList<string> Labels { get => (IList<string>)GetValue(LabelsProperty); set => SetValue(LabelsProperty, value); }
    }
}
