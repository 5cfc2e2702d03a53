/*
 * Static wrappers over the platform settings store that keep login data and group counts under
 * fixed keys. Every getter reads the store afresh and every setter writes through at once, with no
 * caching. Missing entries fall back to an empty string, zero, or the current UTC time.
 */
using System;
using System.Collections.Generic;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace alraBex.Helpers
{
    public class Settings
    {
        #region Accessors

        static ISettings AppSettings => CrossSettings.Current;

        public static string Username
        {
            get
            {
                return AppSettings.GetValueOrDefault("Username", "");
            }

            set
            {
                AppSettings.AddOrUpdateValue("Username", value);
            }
        }

        public static string Password
        {
            get
            {
                return AppSettings.GetValueOrDefault("Password", "");
            }

            set
            {
                AppSettings.AddOrUpdateValue("Password", value);
            }
        }

        /// <summary>
        /// Clears the token, user name and password. Roles and group settings stay stored.
        /// </summary>
        public static void Logout()
        {
            // Writes empty strings rather than removing keys, so the getters return the same
            // values as when nothing was ever stored.
            AccessToken = "";
            Username = "";
            Password = "";
        }

        public static string AccessToken
        {
            get
            {
                return AppSettings.GetValueOrDefault("AccessToken", "");
            }

            set
            {
                AppSettings.AddOrUpdateValue("AccessToken", value);
            }
        }

        public static DateTime AccessTokenExpirationDate
        {
            get
            {
                // With nothing stored, the expiry reads as the current UTC time at each read, not
                // as a fixed date.
                return AppSettings.GetValueOrDefault("AccessTokenExpirationDate", DateTime.UtcNow);
            }

            set
            {
                AppSettings.AddOrUpdateValue("AccessTokenExpirationDate", value);
            }
        }

        public static IEnumerable<string> UserRoles
        {
            get
            {
                // Roles are stored comma-joined, so ["a","b"] is saved as "a,b". An empty entry
                // yields one empty string rather than an empty sequence, and a role that contains
                // a comma comes back split in two.
                return AppSettings.GetValueOrDefault("UserRoles", "").Split(',');
            }

            set
            {
                // A null sequence makes string.Join throw.
                AppSettings.AddOrUpdateValue("UserRoles", string.Join(",", value));
            }
        }

        public static int ParameterGroups
        {
            get
            {
                // Zero when never set.
                return AppSettings.GetValueOrDefault("ParameterGroups", 0);
            }

            set
            {
                AppSettings.AddOrUpdateValue("ParameterGroups", value);
            }
        }

        public static int SensorDataGroups
        {
            get
            {
                return AppSettings.GetValueOrDefault("SensorDataGroups", 0);
            }

            set
            {
                AppSettings.AddOrUpdateValue("SensorDataGroups", value);
            }
        }

        #endregion
    }
}
