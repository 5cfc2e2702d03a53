// Stand-in for Syncfusion SfComboBox (package not served here): own code, not the vendor's.
// An XF Picker over DataSource (text from DisplayMemberPath); the picked item is written to SelectedItem.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SfComboBox : ContentView
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null,
            propertyChanged: (b, o, n) => ((SfComboBox)b).Fill());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfComboBox)b).Select());

        readonly Picker picker = new Picker();
        bool filling;

        public SfComboBox()
        {
            picker.SelectedIndexChanged += (s, e) => { if (!filling) SelectedItem = picker.SelectedItem; };
            Content = picker;
        }

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        /// <summary>
        /// IsEditableMode is stored but ignored, because the Picker allows no typing, while
        /// Syncfusion's editable mode lets the user type into the box.
        /// </summary>
        public bool IsEditableMode { get; set; }

        public string DisplayMemberPath
        {
            get => (picker.ItemDisplayBinding as Binding)?.Path;
            set => picker.ItemDisplayBinding = string.IsNullOrEmpty(value) ? null : new Binding(value);
        }

        void Fill()
        {
            filling = true;
            picker.ItemsSource = DataSource?.Cast<object>().ToList();
            filling = false;
            Select();
        }

        void Select()
        {
            filling = true;
            picker.SelectedItem = SelectedItem;
            filling = false;
        }
    }
}
