/*
 * Runs an async action and treats any exception as failure. When it fails and a message key was
 * given, it shows a localized error alert.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace alraBex.Helpers
{
    public static class ErrorHandler
    {
        public static async Task<bool> DoActionWithError(Func<Task<bool>> action, string errMessage = null)
        {
            bool success;
            try
            {
                success = await action();
            }
            catch
            {
                // The exception is swallowed, so the caller sees only false.
                success = false;
            }

            if (!success && !string.IsNullOrEmpty(errMessage))
                {
                    await Application.Current.MainPage.DisplayAlert(ResourceHelper.GetText("Error"), ResourceHelper.GetText(errMessage), ResourceHelper.GetText("OK"));
                }
            // The alert is awaited first, so the result comes back only after the user dismisses
            // it.
            return success;
        }
    }
}
