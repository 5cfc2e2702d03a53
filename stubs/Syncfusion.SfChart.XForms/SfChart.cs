// Stand-in for Syncfusion SfChart (package not served here): own code, not the vendor's. The chart is drawn as text:
// the legend (one Label per visible series), the axis titles, then for each visible series a heading and its points
// as rows "XValue: Y" read by reflection from ItemsSource (NaN or no value shows "-"). Every sub-object gets the chart's
// BindingContext, and any change in them or in an ItemsSource collection redraws the text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : ContentView
    {
        ChartLegend legend;
        ChartAxis primaryAxis, secondaryAxis;
        readonly List<BindableObject> watched = new List<BindableObject>();
        readonly List<INotifyCollectionChanged> watchedSources = new List<INotifyCollectionChanged>();
        bool rendering;

        public SfChart()
        {
            Series.CollectionChanged += (s, e) => Render();
            ChartBehaviors.CollectionChanged += (s, e) => Render();
        }

        /// <summary>
        /// This event is never raised in this stub, so handlers see no data point selection even
        /// with EnableDataPointSelection set, unlike Syncfusion, which raises it when a selectable
        /// point is chosen.
        /// </summary>
        public event EventHandler<ChartSelectionEventArgs> SelectionChanged;

        public ChartLegend Legend { get => legend; set { legend = value; Render(); } }
        public ChartAxis PrimaryAxis { get => primaryAxis; set { primaryAxis = value; Render(); } }
        public ChartAxis SecondaryAxis { get => secondaryAxis; set { secondaryAxis = value; Render(); } }
        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();
        public ChartBehaviorCollection ChartBehaviors { get; } = new ChartBehaviorCollection();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Render();
        }

        IEnumerable<BindableObject> SubObjects()
        {
            var all = new List<BindableObject> { legend, legend?.LabelStyle };
            void AddAxis(ChartAxis a)
            {
                if (a != null) all.AddRange(new BindableObject[] { a, a.LabelStyle, a.Title, a.MajorGridLineStyle });
            }
            AddAxis(primaryAxis);
            AddAxis(secondaryAxis);
            foreach (var s in Series)
            {
                all.Add(s);
                AddAxis((s as LineSeries)?.YAxis);
            }
            all.AddRange(ChartBehaviors);
            return all.Where(o => o != null);
        }

        void SubObjectChanged(object sender, PropertyChangedEventArgs e) => Render();
        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) => Render();

        void Render()
        {
            if (rendering) return;
            rendering = true;
            try
            {
                foreach (var o in watched) o.PropertyChanged -= SubObjectChanged;
                foreach (var c in watchedSources) c.CollectionChanged -= SourceChanged;
                watched.Clear();
                watchedSources.Clear();
                foreach (var o in SubObjects())
                {
                    SetInheritedBindingContext(o, BindingContext);
                    o.PropertyChanged += SubObjectChanged;
                    watched.Add(o);
                }
                foreach (var s in Series)
                    if (s.ItemsSource is INotifyCollectionChanged c)
                    {
                        c.CollectionChanged += SourceChanged;
                        watchedSources.Add(c);
                    }
                Content = Build();
            }
            finally { rendering = false; }
        }

        View Build()
        {
            var stack = new StackLayout();
            var visible = Series.Where(s => s.IsVisible).ToList();
            if (legend != null)
            {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                foreach (var s in visible.Where(s => s.IsVisibleOnLegend))
                    row.Children.Add(new Label { Text = s.Label });
                stack.Children.Add(row);
            }
            foreach (var axis in new[] { primaryAxis, secondaryAxis }.Concat(visible.OfType<LineSeries>().Select(s => s.YAxis)))
                if (axis != null && axis.IsVisible && !string.IsNullOrEmpty(axis.Title?.Text))
                    stack.Children.Add(new Label { Text = axis.Title.Text });
            foreach (var s in visible)
            {
                stack.Children.Add(new Label { Text = s.Label, FontAttributes = FontAttributes.Bold });
                if (s.ItemsSource is IEnumerable items)
                    foreach (var item in items)
                        stack.Children.Add(new Label { Text = $"{Read(item, s.XBindingPath)}: {FormatY(Read(item, s.YBindingPath))}" });
            }
            return stack;
        }

        static object Read(object item, string path) =>
            item == null || string.IsNullOrEmpty(path) ? null : item.GetType().GetProperty(path)?.GetValue(item);

        static string FormatY(object value)
        {
            if (!(value is IConvertible)) return "-";
            double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return double.IsNaN(d) ? "-" : d.ToString("0.##", CultureInfo.CurrentCulture);
        }
    }

    public class ChartSelectionEventArgs : EventArgs { }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries> { }
    public class ChartBehaviorCollection : ObservableCollection<ChartBehavior> { }

    public class ChartLegend : BindableObject
    {
        ChartLegendLabelStyle labelStyle;
        public Thickness ItemMargin { get; set; }
        public Thickness Margin { get; set; }
        public ChartLegendLabelStyle LabelStyle { get => labelStyle; set { labelStyle = value; OnPropertyChanged(); } }
    }

    public class ChartLegendLabelStyle : BindableObject
    {
        public double FontSize { get; set; }
        public string FontFamily { get; set; }
        public Color TextColor { get; set; }
    }

    public abstract class ChartAxis : BindableObject
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ChartAxis), true);
        ChartAxisLabelStyle labelStyle;
        ChartAxisTitle title;
        ChartLineStyle majorGridLineStyle;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool OpposedPosition { get; set; }
        public ChartAxisLabelStyle LabelStyle { get => labelStyle; set { labelStyle = value; OnPropertyChanged(); } }
        public ChartAxisTitle Title { get => title; set { title = value; OnPropertyChanged(); } }
        public ChartLineStyle MajorGridLineStyle { get => majorGridLineStyle; set { majorGridLineStyle = value; OnPropertyChanged(); } }
    }

    public class CategoryAxis : ChartAxis { }

    public enum NumericalPadding { Auto, None, Normal, Round, Additional, RoundStart, RoundEnd, PrependInterval, AppendInterval }

    public class NumericalAxis : ChartAxis
    {
        /// <summary>
        /// Maximum, Minimum, Interval and RangePadding are stored but set no range here, so every
        /// point prints whatever the data holds, whereas Syncfusion clips and spaces the axis by
        /// them.
        /// </summary>
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double?), typeof(NumericalAxis));
        public double? Maximum { get => (double?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double? Minimum { get; set; }
        public double? Interval { get; set; }
        public NumericalPadding RangePadding { get; set; }
    }

    public class ChartAxisLabelStyle : BindableObject
    {
        public double FontSize { get; set; }
        public string FontFamily { get; set; }
        /// <summary>
        /// No axis labels are drawn here, so LabelFormat and the font settings change nothing,
        /// while Syncfusion formats and styles the axis labels with them.
        /// </summary>
        public string LabelFormat { get; set; }
    }

    public class ChartAxisTitle : BindableObject
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartAxisTitle));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public double FontSize { get; set; }
        public string FontFamily { get; set; }
        public Color TextColor { get; set; }
    }

    public class ChartLineStyle : BindableObject
    {
        public Color StrokeColor { get; set; }
    }

    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(ChartSeries));
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(ChartSeries));
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ChartSeries), true);
        public static readonly BindableProperty IsVisibleOnLegendProperty = BindableProperty.Create(nameof(IsVisibleOnLegend), typeof(bool), typeof(ChartSeries), true);
        string xPath, yPath;

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsVisibleOnLegend { get => (bool)GetValue(IsVisibleOnLegendProperty); set => SetValue(IsVisibleOnLegendProperty, value); }
        public string XBindingPath { get => xPath; set { xPath = value; OnPropertyChanged(); } }
        public string YBindingPath { get => yPath; set { yPath = value; OnPropertyChanged(); } }
        public Color Color { get; set; }
        public Color StrokeColor { get; set; }
        /// <summary>
        /// EnableTooltip, EnableAnimation and AnimationDuration have no effect here, whereas
        /// Syncfusion shows tooltips on touch and animates the series in.
        /// </summary>
        public bool EnableTooltip { get; set; }
        public bool EnableAnimation { get; set; }
        public double AnimationDuration { get; set; }
        public bool EnableDataPointSelection { get; set; }
    }

    /// <summary>
    /// Column and line series print the same rows here, and Spacing, StrokeWidth and the colors
    /// shape nothing, where Syncfusion draws bars and lines with them.
    /// </summary>
    public class ColumnSeries : ChartSeries
    {
        public double Spacing { get; set; }
    }

    public class LineSeries : ChartSeries
    {
        NumericalAxis yAxis;
        public double StrokeWidth { get; set; }
        public NumericalAxis YAxis { get => yAxis; set { yAxis = value; OnPropertyChanged(); } }
    }

    public abstract class ChartBehavior : BindableObject { }

    /// <summary>
    /// This behavior adds no zooming or panning in this stub, unlike Syncfusion. It only counts as
    /// a watched sub-object that redraws the text when it changes.
    /// </summary>
    public class ChartZoomPanBehavior : ChartBehavior { }
}
