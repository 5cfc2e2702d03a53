/*
 * Maps an expanded or collapsed flag to a display value chosen by the converter parameter. "Image"
 * gives a down or right arrow resource path, "Label" gives the active or passive text colour as a
 * hex string, and any other parameter gives the category colour.
 */
namespace alraBex.Helpers
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class BoolToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
            {
                // A null parameter throws here, because ToString is called on it before any
                // comparison.
                if(parameter.ToString() == "Image")
                {
                    return "resource://alraBex.Resources.svg_icons.down-arrow.svg";
                }
                else if (parameter.ToString() == "Label")
                {
                    return ColorResource.Get("TextActiveColor").ToHex();
                }
                else
                {
                    // Any parameter other than "Image" or "Label" falls through to this branch,
                    // such as an empty or misspelled one.
                    return ColorResource.Get("CategoryActiveColor").ToHex();
                }
            }
                
            else
            {
                if(parameter.ToString() == "Image")
                {
                    return "resource://alraBex.Resources.svg_icons.right-arrow.svg";
                }
                else if (parameter.ToString() == "Label")
                {
                    return ColorResource.Get("TextPassiveColor").ToHex();
                }
                else
                {
                    return ColorResource.Get("CategoryPassiveColor").ToHex();
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
