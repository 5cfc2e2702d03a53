// Stand-in for Syncfusion SfPicker (package not served here): own code, not the vendor's.
// Hidden while closed. While IsOpen it shows a header Label (HeaderText), one Label per item (text from DisplayMemberPath,
// the current choice prefixed "> ", a tap chooses it) and OK / Cancel Buttons. The choice starts at SelectedItem when
// that is one of the items, else at the first item. OK stores the choice in SelectedItem, closes the picker and raises
// OkButtonClicked (OldValue = SelectedItem at open time, NewValue = the choice); Cancel closes it and raises CancelButtonClicked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode { Default, Dialog }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public class SfPicker : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfPicker), null,
            propertyChanged: (b, o, n) => ((SfPicker)b).OnItemsChanged());
        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(SfPicker), null,
            propertyChanged: (b, o, n) => ((SfPicker)b).header.Text = (string)n);

        readonly Label header = new Label { FontAttributes = FontAttributes.Bold };
        readonly StackLayout itemStack = new StackLayout();
        readonly StackLayout footer = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };
        readonly Button ok = new Button { Text = "OK" };
        readonly Button cancel = new Button { Text = "Cancel" };
        List<object> items = new List<object>();
        object valueAtOpen, choice;
        bool isOpen;

        public SfPicker()
        {
            IsVisible = false;
            footer.Children.Add(ok);
            footer.Children.Add(cancel);
            ok.Clicked += (s, e) =>
            {
                var old = valueAtOpen;
                SelectedItem = choice;
                IsOpen = false;
                OkButtonClicked?.Invoke(this, new SelectionChangedEventArgs(old, choice));
            };
            cancel.Clicked += (s, e) =>
            {
                IsOpen = false;
                CancelButtonClicked?.Invoke(this, new SelectionChangedEventArgs(valueAtOpen, valueAtOpen));
            };
            Content = new StackLayout { Children = { header, itemStack, footer } };
        }

        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;
        public event EventHandler<SelectionChangedEventArgs> CancelButtonClicked;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public string DisplayMemberPath { get; set; }
        /// <summary>
        /// SelectedItem is a plain property here, so a binding to it is never updated when OK
        /// stores the choice; in Syncfusion's SfPicker it is a bindable property.
        /// </summary>
        public object SelectedItem { get; set; }
        /// <summary>
        /// PickerMode is only stored, so the picker always shows in place of its own view; in
        /// Syncfusion's SfPicker the Dialog mode shows it as a popup.
        /// </summary>
        public PickerMode PickerMode { get; set; }
        public bool ShowFooter { get; set; } = true;
        public Color HeaderBackgroundColor { get; set; } = Color.Default;
        public Color SelectedItemTextColor { get; set; } = Color.Default;
        public double SelectedItemFontSize { get; set; } = 16;
        public Color UnSelectedItemTextColor { get; set; } = Color.Default;
        public double UnSelectedItemFontSize { get; set; } = 14;
        public Color CancelButtonBackgroundColor { get; set; } = Color.Default;
        public Color CancelButtonTextColor { get; set; } = Color.Default;
        public Color OKButtonBackgroundColor { get; set; } = Color.Default;
        public Color OKButtonTextColor { get; set; } = Color.Default;
        public double PickerWidth { get; set; } = -1;

        public bool IsOpen
        {
            get => isOpen;
            set
            {
                isOpen = value;
                if (value)
                {
                    valueAtOpen = SelectedItem;
                    choice = null;
                    header.BackgroundColor = HeaderBackgroundColor;
                    footer.IsVisible = ShowFooter;
                    ok.BackgroundColor = OKButtonBackgroundColor;
                    ok.TextColor = OKButtonTextColor;
                    cancel.BackgroundColor = CancelButtonBackgroundColor;
                    cancel.TextColor = CancelButtonTextColor;
                    WidthRequest = PickerWidth;
                    OnItemsChanged();
                }
                IsVisible = value;
            }
        }

        void OnItemsChanged()
        {
            items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (!items.Contains(choice))
                choice = items.Contains(SelectedItem) ? SelectedItem : items.FirstOrDefault();
            ShowItems();
        }

        void ShowItems()
        {
            itemStack.Children.Clear();
            if (!isOpen)
                return;
            foreach (var item in items)
            {
                bool chosen = Equals(item, choice);
                var label = new Label
                {
                    Text = (chosen ? "> " : "") + DisplayText(item),
                    TextColor = chosen ? SelectedItemTextColor : UnSelectedItemTextColor,
                    FontSize = chosen ? SelectedItemFontSize : UnSelectedItemFontSize,
                    HorizontalOptions = LayoutOptions.Center,
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => { choice = item; ShowItems(); };
                label.GestureRecognizers.Add(tap);
                itemStack.Children.Add(label);
            }
        }

        string DisplayText(object item)
        {
            var value = string.IsNullOrEmpty(DisplayMemberPath) ? item : item?.GetType().GetProperty(DisplayMemberPath)?.GetValue(item);
            return value?.ToString() ?? "";
        }
    }
}
