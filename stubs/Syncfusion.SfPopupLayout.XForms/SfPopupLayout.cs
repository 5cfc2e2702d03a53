// Stand-in for Syncfusion SfPopupLayout (package not served here): own code, not the vendor's. Show() pushes a modal
// page holding the header and content templates' views (BindingContext = the popup's); IsOpen = false pops that page
// when it is on top, and a pop from elsewhere (e.g. back) marks the popup closed. Its page type is PopupPage, so that
// the phone host keeps the page under it on screen, as the real overlay does.
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class SfPopupLayout : View
    {
        PopupPage page;

        public PopupView PopupView { get; } = new PopupView();

        public bool IsOpen
        {
            get => page != null;
            set
            {
                if (value) { if (page == null) Show(false); }
                else Close();
            }
        }

        public void Show(bool relativeToCenter = false)
        {
            var app = Application.Current;
            if (page != null || app?.MainPage == null) return;
            var body = new StackLayout { BackgroundColor = PopupView.BackgroundColor, HeightRequest = PopupView.HeightRequest, Spacing = 0 };
            if (PopupView.HeaderTemplate?.CreateContent() is View header) body.Children.Add(header);
            if (PopupView.ContentTemplate?.CreateContent() is View content) body.Children.Add(content);
            page = new PopupPage { Content = body, BindingContext = BindingContext };
            app.ModalPopped += OnModalPopped;
            app.MainPage.Navigation.PushModalAsync(page, false);
        }

        void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            if (e.Modal != page) return;
            ((Application)sender).ModalPopped -= OnModalPopped;
            page = null;
        }

        void Close()
        {
            var nav = Application.Current?.MainPage?.Navigation;
            if (page != null && nav != null && nav.ModalStack.LastOrDefault() == page)
                nav.PopModalAsync(false);
        }
    }

    /// <summary>The popup's page: the phone host keeps the page under it on screen (no Disappearing).</summary>
    sealed class PopupPage : ContentPage { }

    public class PopupView : View
    {
        public DataTemplate ContentTemplate { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public bool ShowFooter { get; set; }
        public bool ShowCloseButton { get; set; }
        public PopupStyle PopupStyle { get; } = new PopupStyle();
    }

    public class PopupStyle : BindableObject
    {
        public double BorderThickness { get; set; }
    }
}
