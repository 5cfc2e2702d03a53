/*
 * Turns a bool into a colour replacement map. True yields a map that swaps #666666 for #ececed,
 * and false yields an empty map, so the bound element keeps its own colours.
 */
namespace alraBex.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Xamarin.Forms;

    public class BoolToColorReplaceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Dictionary<string, string> colorReplaceMap;
            // A null or non-bool value makes this unboxing cast throw.
            if (!(bool)value)
                 {
                colorReplaceMap = new Dictionary<string, string>();
            }
            else
            {
                colorReplaceMap = new Dictionary<string, string>();
                colorReplaceMap.Add("#666666", "#ececed");
            }

            return colorReplaceMap;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; converting back always throws.
            throw new NotImplementedException();
        }
    }
}
