// Stand-in for FFImageLoading.Forms / FFImageLoading.Svg.Forms (packages not served here): own code, not the vendor's.
// The images are plain Xamarin.Forms Images (Source is Image.SourceProperty); nothing is loaded or drawn, so a missing
// resource never throws. The phone host prints an image by its resource name.
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image { }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage { }

    public class SvgImageSource : ImageSource
    {
        readonly string resource;

        SvgImageSource(string resource) => this.resource = resource;

        public static SvgImageSource FromResource(string resource, Assembly resolvingAssembly = null, int vectorWidth = 0,
            int vectorHeight = 0, bool useDipUnits = true, Dictionary<string, string> replaceStringMap = null) => new SvgImageSource(resource);

        public override string ToString() => resource;
    }
}
