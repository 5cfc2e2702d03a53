using System;
using System.Linq;
using System.Text.RegularExpressions;
using alraBex.Resx;
using Xamarin.Forms;

namespace alraBex
{
    /// <summary>
    /// Extensions methods for getting localized resource text
    /// make sure to check more localization details in the App.Xaml where a static binding resource object is exposed via <see cref="Resx.AppResources"/>
    /// some android disucssion about localization https://forums.xamarin.com/discussion/88374/resource-file-not-found-in-android-project
    /// </summary>
    public class ResourceHelper
    {
        #region data members
        /// <summary>
        /// Each period, comma, question mark or whitespace character becomes one underscore, so
        /// "Are you sure?" looks up "Are_you_sure_" and "a, b" looks up "a__b".
        /// </summary>
        static readonly string pattern = "[\\.\\,\\?\\s]";
        static readonly Regex regex = new Regex(pattern);
        #endregion

        /// <summary>
        /// Only static members are used, so no instances are created.
        /// </summary>
        private ResourceHelper()
        {
        }

        #region static methods
        /// <summary>
        /// Get the localized string for a given resource name. If the localization is not found, the name will be returned
        /// </summary>
        /// <returns>The text.</returns>
        /// <param name="name">Name.</param>
        public static string GetText(string name)
        {
            string key = ReplaceSpaces(name);
            string value = AppResources.ResourceManager.GetString(key);
            // Falls back to the name as given, with its spaces and punctuation, not to the
            // underscored key.
            return value ?? name;
        }

        /// <summary>
        /// Get the localized string for a given resource name. If the localization is not found, the name will be returned
        /// </summary>
        /// <returns>The text.</returns>
        /// <param name="name">Name.</param>
        /// <param name="cultureName">Culture name.</param>
        public static string GetText(string name, string cultureName)
        {
            string key = ReplaceSpaces(name);
            // The CultureInfo constructor throws when cultureName is null or is not a known
            // culture name.
            string value = AppResources.ResourceManager.GetString(key, new System.Globalization.CultureInfo(cultureName));
            return value ?? name;
        }

        /// <summary>
        /// Get the localized string for a given resource name. If the localization is not found, the default text will be returned
        /// </summary>
        /// <returns>The text.</returns>
        /// <param name="name">Name.</param>
        /// <param name="cultureName">Culture name.</param>
        public static string GetText(string name, string cultureName, string defaultText)
        {
            string key = ReplaceSpaces(name);
            string value;
            // A null or empty culture name uses the current UI culture instead of throwing.
            if (string.IsNullOrEmpty(cultureName))
                value = AppResources.ResourceManager.GetString(key);
            else
                value = AppResources.ResourceManager.GetString(key, new System.Globalization.CultureInfo(cultureName));
            return value ?? defaultText;
        }

        /// <summary>
        /// Gets an IEnumerable with the enum codes and its resources in the current language
        /// </summary>
        /// <returns>The enum bindable list.</returns>
        /// <typeparam name="T">enums already attribute based with the resource keys</typeparam>
        public static System.Collections.Generic.IEnumerable<EnumIdDesc> GetEnumBindableList<T>()
        {
            // T must be an enum type or Enum.GetValues throws. Convert.ToInt32 throws for member
            // values outside the int range.
            var itemlist = Enum.GetValues(typeof(T)).Cast<T>().ToList();
            // Select is deferred, so the texts are looked up every time the result is enumerated,
            // in the culture current at that moment.
            return itemlist.Select(
                v => new EnumIdDesc { Id = Convert.ToInt32(v), Description = GetText(v.ToString()) });
        }

        /// <summary>
        /// Gets an IEnumerable with the enum codes and its resources in a given language
        /// </summary>
        /// <returns>The enum bindable list.</returns>
        /// <typeparam name="T">enums already attribute based with the resource keys</typeparam>
        public static System.Collections.Generic.IEnumerable<EnumIdDesc> GetEnumBindableList<T>(string cultureName)
        {
            var itemlist = Enum.GetValues(typeof(T)).Cast<T>().ToList();
            return itemlist.Select(
                v => new EnumIdDesc { Id = Convert.ToInt32(v), Description = GetText(v.ToString(), cultureName) });
        }

        /// <summary>
        /// Adds the translated text of a resource key to the given dictionary
        /// </summary>
        /// <returns>the given dictionary</returns>
        /// <param name="dict">dictionary</param>
        /// <param name="resource"> resource key item to find</param>
        public static System.Collections.Generic.Dictionary<string, string> AddTranslationItem(System.Collections.Generic.Dictionary<string, string> dict, string resource)
        {
            // Dictionary.Add throws if the key is already present, so each resource key can be
            // added only once.
            dict.Add(resource, GetText(resource));
            return dict;
        }

        /// <summary>
        /// Fill (or mix) a given translation dictionary with the enumerations dictionaries of a specific Enumeration. This method should be used once per resource, a resouce could be a mix of many enums
        /// </summary>
        /// <returns>The translation dictionary.</returns>
        /// <param name="target">Target Dictionary, if null, a new dictionary will be create</param>
        /// <typeparam name="T">Enum type</typeparam>
        public static System.Collections.Generic.Dictionary<string, string> GetTranslationDictionary<T>(System.Collections.Generic.Dictionary<string, string> target = null)
        {
            if (target == null)
            {
                target = new System.Collections.Generic.Dictionary<string, string>();
            }

            // ToDictionary throws if two enum members share the same numeric value.
            var translations = GetEnumBindableList<T>().ToDictionary(k => k.Id, v => v.Description);
            // The English descriptions become the keys, so a value in any language can be mapped
            // back to the enum's English text.
            var englishItems = GetEnumBindableList<T>("en");
            foreach (var englishItem in englishItems)
            {
                // The indexer overwrites existing entries. When several enums are mixed into one
                // target, an English text they share keeps the last translation, e.g. "Stop" ->
                // "Detener".
                target[englishItem.Description] = translations[englishItem.Id];
            }
            return target;
        }

        /// <summary>
        /// Replaces the spaces for the given resource Text by underscores
        /// </summary>
        /// <returns>Resource Text with underscores</returns>
        /// <param name="name">Name.</param>
        public static string ReplaceSpaces(string name)
        {
            // A null name is treated as empty instead of letting Regex.Replace throw.
            return regex.Replace(name ?? "", "_");
        }
        #endregion

        #region classes
        /// <summary>
        /// Class to map an enum item, ID and its related Description
        /// </summary>
        public class EnumIdDesc
        {
            public int Id { get; set; }
            public string Description { get; set; }
        }
        #endregion
    }
}
