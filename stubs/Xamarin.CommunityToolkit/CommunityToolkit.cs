// Stand-in for Xamarin.CommunityToolkit (package not served here; own code written from the callers, not the vendor's):
// AsyncCommand, DisplaySnackBarAsync / DisplayToastAsync and ImageResourceExtension. Snackbars and toasts are kept in
// Xamarin.CommunityToolkit.Helpers.ShownMessages, which the phone host prints and whose action button it presses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public class AsyncCommand : ICommand
    {
        readonly Func<Task> execute;
        public AsyncCommand(Func<Task> execute) => this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => true;
        // Starts the delegate on the calling thread; like the toolkit, errors surface on the synchronization context.
        public async void Execute(object parameter) => await execute();
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class VisualElementExtension
    {
        public static Task<bool> DisplaySnackBarAsync(this VisualElement visualElement, string message, string actionButtonText,
            Func<Task> action, TimeSpan? duration = null) =>
            ShownMessages.Show("snackbar", message, actionButtonText, action, duration ?? TimeSpan.FromMilliseconds(3000));

        public static Task DisplayToastAsync(this VisualElement visualElement, string message, int durationMilliseconds = 3000) =>
            ShownMessages.Show("toast", message, null, null, TimeSpan.FromMilliseconds(durationMilliseconds));
    }

    [ContentProperty(nameof(Id))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Id { get; set; }
        public ImageSource ProvideValue(IServiceProvider serviceProvider) =>
            Id == null ? null : ImageSource.FromResource(Id, typeof(ImageResourceExtension).Assembly);
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>A snackbar or toast while it is on screen. Press() is the tap on its action button.</summary>
    public sealed class ShownMessage
    {
        internal readonly TaskCompletionSource<bool> Done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        internal Func<Task> Action;
        public string Kind { get; internal set; }
        public string Text { get; internal set; }
        public string ActionButtonText { get; internal set; }

        public async Task Press()
        {
            if (!ShownMessages.Close(this)) return;
            if (Action != null) await Action();
            Done.TrySetResult(true);
        }
        public override string ToString() => $"{Kind}: {Text}" + (ActionButtonText == null ? "" : $" [{ActionButtonText}]");
    }

    /// <summary>The snackbars and toasts on screen, oldest first.</summary>
    public static class ShownMessages
    {
        static readonly List<ShownMessage> open = new List<ShownMessage>();

        public static IReadOnlyList<ShownMessage> Open { get { lock (open) return open.ToList(); } }

        internal static Task<bool> Show(string kind, string text, string actionText, Func<Task> action, TimeSpan duration)
        {
            var m = new ShownMessage { Kind = kind, Text = text, ActionButtonText = actionText, Action = action };
            lock (open) open.Add(m);
            Task.Delay(duration).ContinueWith(_ => { if (Close(m)) m.Done.TrySetResult(false); });
            return m.Done.Task;
        }

        internal static bool Close(ShownMessage m) { lock (open) return open.Remove(m); }

        /// <summary>Drops every message (a new app start); each is done as a dismissed one is.</summary>
        public static void Clear() { lock (open) { foreach (var m in open) m.Done.TrySetResult(false); open.Clear(); } }
    }
}
