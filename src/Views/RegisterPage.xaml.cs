/*
 * Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using alraBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class RegisterPage : ContentPage
  {
    public RegisterPage()
    {
      // Builds the XAML-declared controls; named elements stay null until this runs.
      InitializeComponent();
    }
  }
}
