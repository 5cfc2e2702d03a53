/*
 * Reads a colour from the current application's resources by key and casts it to Color.
 */
using Xamarin.Forms;

namespace alraBex.Helpers
{
    public class ColorResource
    {
        public static Color Get(string resource) => (Color)Application.Current.Resources[resource];
    }
}
