/*
 * Supplies server addresses. Each one is read from an environment variable on every access and
 * falls back to a built-in default when the variable is unset.
 */
using System;

namespace alraBex.Helpers
{
    public class Constants
    {
        public static string BaseApiAddress => Environment.GetEnvironmentVariable("ALRABEX_API") ?? "https://dev.devicecloud.example";

        public static string BaseWebsocketAddress => Environment.GetEnvironmentVariable("ALRABEX_WS") ?? "wss://dev.devicecloud.example";

        /// <summary>
        /// Built from BaseApiAddress, so the same override applies.
        /// </summary>
        public static string RegisterAddress => BaseApiAddress + "/Account/RegisterApi";
    }
}
