/*
 * Extension methods that push or pop pages while a static flag blocks overlapping transitions, so
 * a repeated tap cannot start a second push or pop before the first finishes. A call made during a
 * transition returns at once and does nothing. The flag is cleared in finally blocks, so a
 * throwing factory, callback or navigation still frees it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit;
using Xamarin.Forms;

namespace alraBex.Helpers
{
    public static class NavigationHelper
    {
        /// <summary>
        /// Shared by every page and by both methods; it is a plain bool with no locking.
        /// </summary>
        static bool InTransition;

        public static bool CanPush => !InTransition;

        public static async Task PushPage(this NavigableElement currentPage, Func<Page> newPageAction = null, bool modal = false)
        {
            if (!InTransition)
            {
                InTransition = true;
                try
                {
                    var newPage = newPageAction?.Invoke();

                    var navigation = currentPage.Navigation;
                    var stack = modal ? navigation.ModalStack : navigation.NavigationStack;

                    // Skips the push when the factory returns null, or when the top page of the
                    // chosen stack already has the same type, as with a second tap that opens the
                    // same page.
                    if ((newPage != null) && (newPage?.GetType() != stack.LastOrDefault()?.GetType()))
                    {
                        if (!modal)
                            await navigation.PushAsync(newPage);
                        else
                            await navigation.PushModalAsync(newPage);
                    }
                }
                finally
                {
                    InTransition = false;
                }
            }
        }
    
        public static async Task PopPage(this NavigableElement currentPage, Func<Task<bool>> action = null, bool modal = false)
        {
            if (!InTransition)
            {
                InTransition = true;
                try
                {
                    // A null callback means pop. Otherwise its result decides, and because it runs
                    // inside the guard, no push can start meanwhile.
                    var pop = (action == null) || await action();

                    var navigation = currentPage.Navigation;
                    var stack = modal ? navigation.ModalStack : navigation.NavigationStack;
                    // Pops only when the calling page is on top of the chosen stack, so a page
                    // that is no longer on top cannot pop another one.
                    if (pop && (stack.LastOrDefault() == currentPage))
                    {
                        if (!modal)
                            await navigation.PopAsync();
                        else
                            await navigation.PopModalAsync();
                    }
                }
                finally
                {
                    InTransition = false;
                }
            }
        }
    }
}
