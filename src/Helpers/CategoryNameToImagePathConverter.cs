namespace alraBex.Helpers
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    /// <summary>
    /// Maps a parameter group key to its icon, as the app's other image paths are built:
    /// "resource://alraBex.Resources.svg_icons.{key}.svg" with the key in lower case.
    /// </summary>
    public class CategoryNameToImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "resource://alraBex.Resources.svg_icons." + value?.ToString().ToLower() + ".svg";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
