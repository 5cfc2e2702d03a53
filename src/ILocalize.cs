/*
 * Interface for reading the current culture and setting the locale.
 */
using System.Globalization;

namespace alraBex;

public interface ILocalize
{
    CultureInfo GetCurrentCultureInfo();
    void SetLocale(CultureInfo ci);
}
