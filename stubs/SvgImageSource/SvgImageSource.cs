// Stand-in for Xamarin.Forms.Svg's SvgImageSource (package not served here): own code, not the vendor's. The source
// is the manifest resource of the registered assembly whose name ends with Source (case-insensitive), served as an
// unconverted SVG stream (null when there is none); ToString() gives the Source name.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Xamarin.Forms.Svg
{
    public class SvgImageSource : StreamImageSource
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(SvgImageSource));
        static Assembly registered;

        public SvgImageSource() => Stream = _ => Task.FromResult(Open());

        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterAssembly(Type typeHavingResource = null) =>
            registered = typeHavingResource?.GetTypeInfo().Assembly ?? Assembly.GetCallingAssembly();

        public static ImageSource FromSvgResource(string resource, double width, double height, Color color = default) =>
            new SvgImageSource { Source = resource };

        System.IO.Stream Open()
        {
            var name = string.IsNullOrEmpty(Source) ? null
                : registered?.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(Source, StringComparison.OrdinalIgnoreCase));
            return name == null ? null : registered.GetManifestResourceStream(name);
        }

        public override string ToString() => Source;
    }
}
