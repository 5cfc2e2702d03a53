using System.Globalization;
using System.Resources;

namespace alraBex.Resx
{
    /// <summary>
    /// Strongly typed access to Resx/AppResources.resx, as the resx designer generates it.
    /// </summary>
    public class AppResources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("alraBex.Resx.AppResources", typeof(AppResources).Assembly));

        public static CultureInfo Culture { get; set; }
    }
}
