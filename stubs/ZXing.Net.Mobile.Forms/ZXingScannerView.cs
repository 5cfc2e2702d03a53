// Stand-in for ZXing.Net.Mobile.Forms (package not served here): own code, not the vendor's. There is no camera: the
// scanner view shows "camera: scanning" while IsScanning, and RaiseScanResult (called by the phone host's `scan`)
// plays the decoder, raising OnScanResult only while scanning and analysing. The phone has no torch.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(ZXing.Result result);

    public delegate void FlashButtonClickedDelegate(Button sender, EventArgs e);

    public class ZXingScannerView : ContentView
    {
        readonly Label status = new Label { Text = "camera: scanning", IsVisible = false };
        bool isScanning;

        public ZXingScannerView() => Content = status;

        public event ScanResultDelegate OnScanResult;

        public bool IsAnalyzing { get; set; } = true;
        public bool IsScanning { get => isScanning; set => status.IsVisible = isScanning = value; }
        /// <summary>
        /// IsTorchOn is only stored and lights nothing here, whereas the library's scanner view
        /// switches the camera's torch on and off.
        /// </summary>
        public bool IsTorchOn { get; set; }
        public bool HasTorch => false;

        public void RaiseScanResult(ZXing.Result result)
        {
            if (IsScanning && IsAnalyzing) OnScanResult?.Invoke(result);
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty TopTextProperty = BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay),
            propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).top.Text = (string)n);
        public static readonly BindableProperty BottomTextProperty = BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay),
            propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).bottom.Text = (string)n);
        public static readonly BindableProperty ShowFlashButtonProperty = BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false,
            propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).flash.IsVisible = (bool)n);

        readonly Label top = new Label(), bottom = new Label();
        readonly Button flash = new Button { Text = "Flash", IsVisible = false, HorizontalOptions = LayoutOptions.End };

        public ZXingDefaultOverlay()
        {
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Children.Add(top, 0, 0);
            Children.Add(bottom, 0, 2);
            Children.Add(flash, 0, 2);
            flash.Clicked += (s, e) => FlashButtonClicked?.Invoke(flash, e);
        }

        public event FlashButtonClickedDelegate FlashButtonClicked;

        public string TopText { get => (string)GetValue(TopTextProperty); set => SetValue(TopTextProperty, value); }
        public string BottomText { get => (string)GetValue(BottomTextProperty); set => SetValue(BottomTextProperty, value); }
        public bool ShowFlashButton { get => (bool)GetValue(ShowFlashButtonProperty); set => SetValue(ShowFlashButtonProperty, value); }
    }
}
