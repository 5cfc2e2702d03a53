// Stand-in for Syncfusion SfPullToRefresh (package not served here): own code, not the vendor's.
// Shows PullableContent, with a "Refreshing..." Label above it while IsRefreshing.
// Phone-host hook: StartRefresh() stands in for the pull gesture.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType { SlideOnTop, Push }

    public class SfPullToRefresh : ContentView
    {
        readonly Label refreshing = new Label { Text = "Refreshing...", IsVisible = false, HorizontalOptions = LayoutOptions.Center };
        readonly StackLayout stack = new StackLayout { Spacing = 0 };
        View pullableContent;

        public SfPullToRefresh()
        {
            stack.Children.Add(refreshing);
            Content = stack;
        }

        public event EventHandler Refreshing;

        public Color ProgressBackgroundColor { get; set; } = Color.Default;
        public Color ProgressStrokeColor { get; set; } = Color.Default;
        public TransitionType TransitionMode { get; set; }

        public bool IsRefreshing
        {
            get => refreshing.IsVisible;
            set => refreshing.IsVisible = value;
        }

        public View PullableContent
        {
            get => pullableContent;
            set
            {
                if (pullableContent != null) stack.Children.Remove(pullableContent);
                pullableContent = value;
                if (value != null) stack.Children.Add(value);
            }
        }

        public void StartRefresh()
        {
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
        }
    }
}
