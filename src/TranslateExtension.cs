/*
 * Markup extension that resolves its Text to a localized string from the embedded resource set,
 * forming the key through ResourceHelper.ReplaceSpaces and falling back to the raw Text when no
 * entry exists.
 */
using System;
using System.Reflection;
using alraBex.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex
{
    /// <summary>
    /// Translate extension based on https://github.com/XLabs/Xamarin-Forms-Labs/wiki/Translate-Extension
    /// </summary>
	[ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		private readonly System.Globalization.CultureInfo ci = null;
		private const string ResourceId = "alraBex.Resx.AppResources";

        public TranslateExtension()
        {
            // On other platforms ci stays null, so GetString uses the current UI culture.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        public string Text { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			if (Text == null)
				return string.Empty;

			// Example: Text "Scan now?" becomes the key "Scan_now_".
			string translation = ResMgr.Value.GetString(ResourceHelper.ReplaceSpaces(Text), ci);
			if (translation == null)
			{
				translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
			}
			return translation;
		}

		/// <summary>
		/// Created on first use and shared by all instances.
		/// </summary>
		static readonly Lazy<System.Resources.ResourceManager> ResMgr = new Lazy<System.Resources.ResourceManager>(() => new System.Resources.ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));
	}
}
