using System.Text.RegularExpressions;

namespace alraBex.Helpers
{
    public static class RegexUtilities
    {
        /// <summary>
        /// A plain local@domain.tld check; null or blank is not valid.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
