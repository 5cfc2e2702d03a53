namespace alraBex.Helpers
{
    using FFImageLoading.Svg.Forms;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [ContentProperty(nameof(Source))]
    public class ImageFromResourceExtension : IMarkupExtension
    {
        static public Assembly DefaultAssembly = IntrospectionExtensions.GetTypeInfo(typeof(Xamarin.CommunityToolkit.Extensions.ImageResourceExtension)).Assembly;

        public string Source { get; set; }

        public string Assembly { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) => GetResourcePath(Source, Assembly);

        public static string GetResourcePath(string name, string assembly = null) => "resource://" + GetFullName(name, assembly);

        public static string GetFullName(string name, string assembly = null)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // Slashes become dots to fit manifest naming. For example, icons/a.svg matches the
            // first resource whose name ends in .icons.a.svg.
            name = name.Replace('/', '.');
            Assembly a = string.IsNullOrEmpty(assembly) ? DefaultAssembly : System.Reflection.Assembly.Load(assembly);

            return a.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith("." + name));
        }

        public static ImageSource GetImage(string name, string assembly = null, Dictionary<string, string> map = null)
        {
            string nameFull = GetFullName(name, assembly);

            if (nameFull == null)
                return null;
            var a = string.IsNullOrEmpty(assembly) ? DefaultAssembly : System.Reflection.Assembly.Load(assembly);

            // Names ending in .svg, in any case, go through the SVG loader with the optional
            // colour replace map; all others load as plain resource images.
            return nameFull.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) ? SvgImageSource.FromResource(nameFull, a, 0, 0, true, map) : ImageSource.FromResource(nameFull, a);
        }
    }
}
