// Stand-in for Syncfusion SfLinearGauge (package not served here): own code, not the vendor's. The gauge is drawn as
// text: one Label per scale ("bar: 12 / 30, marker: 20"), then each annotation's View. Scales, pointers, gradient
// stops and annotations get the gauge's BindingContext, and any change in them redraws the text.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    public class SfLinearGauge : ContentView
    {
        readonly StackLayout stack = new StackLayout();
        readonly List<Label> scaleLabels = new List<Label>();
        readonly List<BindableObject> watched = new List<BindableObject>();
        readonly List<INotifyCollectionChanged> watchedLists = new List<INotifyCollectionChanged>();
        bool rendering;

        public SfLinearGauge()
        {
            Content = stack;
            Scales.CollectionChanged += ListChanged;
            Annotations.CollectionChanged += ListChanged;
        }

        public ObservableCollection<LinearScale> Scales { get; } = new ObservableCollection<LinearScale>();
        public ObservableCollection<LinearGaugeAnnotation> Annotations { get; } = new ObservableCollection<LinearGaugeAnnotation>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Render();
        }

        void ItemChanged(object sender, PropertyChangedEventArgs e) => Render();
        void ListChanged(object sender, NotifyCollectionChangedEventArgs e) => Render();

        void Render()
        {
            if (rendering) return;
            rendering = true;
            try
            {
                foreach (var o in watched) o.PropertyChanged -= ItemChanged;
                foreach (var l in watchedLists) l.CollectionChanged -= ListChanged;
                watched.Clear();
                watchedLists.Clear();
                var objects = new List<BindableObject>();
                foreach (var scale in Scales)
                {
                    objects.Add(scale);
                    watchedLists.Add(scale.Pointers);
                    foreach (var p in scale.Pointers)
                    {
                        objects.Add(p);
                        if (p is BarPointer bar)
                        {
                            watchedLists.Add(bar.GradientStops);
                            objects.AddRange(bar.GradientStops);
                        }
                    }
                }
                objects.AddRange(Annotations);
                foreach (var o in objects.Where(o => o != null))
                {
                    SetInheritedBindingContext(o, BindingContext);
                    o.PropertyChanged += ItemChanged;
                    watched.Add(o);
                }
                foreach (var l in watchedLists) l.CollectionChanged += ListChanged;

                var scales = Scales.Where(s => s != null).ToList();
                while (scaleLabels.Count < scales.Count) scaleLabels.Add(new Label());
                scaleLabels.RemoveRange(scales.Count, scaleLabels.Count - scales.Count);
                for (int i = 0; i < scales.Count; i++) scaleLabels[i].Text = Describe(scales[i]);
                var views = scaleLabels.Cast<View>().Concat(Annotations.Where(a => a?.View != null).Select(a => a.View)).ToList();
                if (!views.SequenceEqual(stack.Children))
                {
                    stack.Children.Clear();
                    foreach (var v in views) stack.Children.Add(v);
                }
            }
            finally { rendering = false; }
        }

        static string Describe(LinearScale scale) => string.Join(", ", scale.Pointers.Where(p => p != null).Select(p =>
            p is BarPointer ? $"bar: {Num(p.Value)} / {Num(scale.MaximumValue)}" : $"marker: {Num(p.Value)}"));

        static string Num(double d) => d.ToString("0.##", CultureInfo.CurrentCulture);
    }

    public enum CornerRadiusType { Start, End, Both, None }

    public enum MarkerShape { Circle, Rectangle, Triangle, InvertedTriangle, Diamond }

    public class LinearScale : BindableObject
    {
        public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(nameof(MaximumValue), typeof(double), typeof(LinearScale), 100.0);
        public double MaximumValue { get => (double)GetValue(MaximumValueProperty); set => SetValue(MaximumValueProperty, value); }
        /// <summary>
        /// MinimumValue is ignored in the text, which shows only the maximum, while Syncfusion
        /// starts the scale at it.
        /// </summary>
        public double MinimumValue { get; set; }
        public CornerRadiusType CornerRadiusType { get; set; }
        public double CornerRadius { get; set; }
        public double ScaleBarSize { get; set; }
        public Color ScaleBarColor { get; set; }
        public bool ShowLabels { get; set; }
        public bool ShowTicks { get; set; }
        public ObservableCollection<LinearPointer> Pointers { get; } = new ObservableCollection<LinearPointer>();
    }

    public abstract class LinearPointer : BindableObject
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(LinearPointer), 0.0);
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public Color Color { get; set; }
        public double Thickness { get; set; }
    }

    public class BarPointer : LinearPointer
    {
        public CornerRadiusType CornerRadiusType { get; set; }
        public double CornerRadius { get; set; }
        /// <summary>
        /// Gradient stops are watched and bound but never drawn, like the colors, sizes and corner
        /// settings here, whereas Syncfusion paints the bar with them.
        /// </summary>
        public ObservableCollection<GaugeGradientStop> GradientStops { get; } = new ObservableCollection<GaugeGradientStop>();
    }

    /// <summary>
    /// MarkerShape and Offset change nothing here, and a symbol pointer is only printed as a marker
    /// value, whereas Syncfusion draws that shape at that offset.
    /// </summary>
    public class SymbolPointer : LinearPointer
    {
        public MarkerShape MarkerShape { get; set; }
        public double Offset { get; set; }
    }

    public class GaugeGradientStop : BindableObject
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(GaugeGradientStop), 0.0);
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public Color Color { get; set; }
    }

    public class LinearGaugeAnnotation : BindableObject
    {
        public static readonly BindableProperty ScaleValueProperty = BindableProperty.Create(nameof(ScaleValue), typeof(double), typeof(LinearGaugeAnnotation), 0.0);
        View view;
        /// <summary>
        /// ScaleValue and ViewMargin do not place the annotation here, so its View is simply
        /// stacked below the scale text, while Syncfusion positions it at that value on the scale.
        /// </summary>
        public double ScaleValue { get => (double)GetValue(ScaleValueProperty); set => SetValue(ScaleValueProperty, value); }
        public Point ViewMargin { get; set; }
        public View View { get => view; set { view = value; OnPropertyChanged(); } }
    }
}
