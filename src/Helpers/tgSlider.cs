/*
 * A Slider that reports the end of a drag: value changes are debounced by 200 ms, and
 * DragCompleted is raised once with the last change. AssignValue is a two-way bindable property
 * that sets Value whenever it changes, letting a binding move the thumb.
 */
namespace alraBex.Helpers
{
    using System;
    using Xamarin.Forms;

    public class tgSlider : Slider
    {
        public static readonly BindableProperty AssignValueProperty = BindableProperty.Create("AssignValue", typeof(double), typeof(tgSlider), 0.0, BindingMode.TwoWay, propertyChanged: AssignValueChanged);

        DebounceDispatcher _dispatcher = new DebounceDispatcher();

        /// <summary>
        /// Starts true, so changes during construction and the first binding raise no
        /// DragCompleted; the first binding-context change turns it off.
        /// </summary>
        public bool ValueEventDisabled { get; set; } = true;

        public tgSlider()
        {
            ValueChanged += TgSlider_ValueChanged;
        }

        private static void AssignValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((tgSlider)bindable).Value = System.Convert.ToDouble(newValue);
        }

        public event EventHandler<ValueChangedEventArgs> DragCompleted;
        public double AssignValue
        {
            get { return (double)GetValue(AssignValueProperty); }
            set { SetValue(AssignValueProperty, value); }
        }

        private void TgSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (ValueEventDisabled) return;

            _dispatcher.Debounce(200, o => {
                // Runs from the debounce timer's callback, so handlers run off the UI thread.
                DragCompleted?.Invoke(sender, (ValueChangedEventArgs)o);
            }, e);
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Set after the base call. From then on every value change, including one caused by a
            // bound AssignValue, is debounced and raises DragCompleted.
            ValueEventDisabled = false;
        }
    }
}
