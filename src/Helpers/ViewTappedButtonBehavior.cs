/*
 * Makes an attached Xamarin.Forms view play a short animation when activated, then runs a bound
 * command and raises its own Tapped event. On attach it hooks a Button's Clicked or a Switch's
 * Toggled event, or adds a new tap gesture recognizer to any other view. On detach it unhooks the
 * same handler. A shared _isAnimating flag drops activations that arrive while an awaited
 * animation is still running. The behavior mirrors the view's binding context so Command and
 * CommandParameter can bind to the view's own view model.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;

namespace alraBex.Helpers
{
    public class ViewTappedButtonBehavior : Behavior<View>
    {

        /// <summary>
        /// Fade is used when no AnimationType is set.
        /// </summary>
        public static readonly BindableProperty AnimationTypeProperty =
            BindableProperty.Create(nameof(AnimationType), typeof(AnimationType), typeof(ViewTappedButtonBehavior), AnimationType.Fade);

        public AnimationType AnimationType
        {
            get { return (AnimationType)GetValue(AnimationTypeProperty); }
            set { SetValue(AnimationTypeProperty, value); }
        }

        /// <summary>
        /// Binds two-way, but the behavior itself never assigns Command.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ViewTappedButtonBehavior), default(ICommand), BindingMode.TwoWay);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ViewTappedButtonBehavior));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Scale pulses grow to 1.3 times full size in 80 ms and come back in 150 ms. Rotate also
        /// uses the 150 ms value.
        /// </summary>
        private const double SCALE_TO_SIZE = 1.3;
        private const uint SCALE_TO_MS = 80;
        private const uint SCALE_BACK_MS = 150;

        public event EventHandler Tapped;

        public View AssociatedObject { get; private set; }

        /// <summary>
        /// Set at the start of View_Tapped and cleared in its finally block. An activation arriving
        /// in between returns at once, without animating, running the command or raising Tapped.
        /// </summary>
        private bool _isAnimating = false;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            bindable.BindingContextChanged += OnBindingContextChanged;

            if (bindable is Button buttonFormsElement)
            {
                buttonFormsElement.Clicked += View_Tapped;
            }
            else if (bindable is Switch switchFormsElement)
            {
                switchFormsElement.Toggled += View_Tapped;
            }
            else
            {
                // Views without a built-in activation event get a fresh recognizer, so taps reach
                // View_Tapped.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += View_Tapped;
                bindable.GestureRecognizers.Add(tapGestureRecognizer);
            }

            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;

            // Uses the same type checks as attach. For other views only the first gesture
            // recognizer is examined, and the handler is removed only if that recognizer is a
            // TapGestureRecognizer.
            if (bindable is Button buttonFormsElement)
                buttonFormsElement.Clicked -= View_Tapped;
            else if (bindable is Switch switchFormsElement)
                switchFormsElement.Toggled -= View_Tapped;
            else if (bindable.GestureRecognizers.FirstOrDefault() is TapGestureRecognizer tapGestureRecognizer)
                tapGestureRecognizer.Tapped -= View_Tapped;

            base.OnDetachingFrom(bindable);
        }

        private async void View_Tapped(object sender, EventArgs e)
        {
            if (_isAnimating) return;
            _isAnimating = true;

            var view = sender as View;
            // Stops any animation still running on the view, such as an earlier ScaleMultiple
            // pulse, before the new one starts.
            view.CancelAnimations();
            // The method waits for this block, so the command runs only after the awaited
            // animation steps finish.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    if (this.AnimationType == AnimationType.Fade)
                    {
                        await view.FadeTo(0.3, 300);
                        await view.FadeTo(1, 300);
                    }
                    else if (this.AnimationType == AnimationType.ScaleMultiple)
                    {
                        // Unlike Scale, this is not awaited. The flag clears and the command runs
                        // at once, so quick repeated taps can each start another scale pulse. The
                        // way back starts on the main thread.
                        _ = view.ScaleTo(SCALE_TO_SIZE, SCALE_TO_MS, Easing.CubicIn)
                            .ContinueWith(_ => view.ScaleTo(1, SCALE_BACK_MS, Easing.CubicOut), TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else if (this.AnimationType == AnimationType.Scale)
                    {
                        await view.ScaleTo(SCALE_TO_SIZE, SCALE_TO_MS, Easing.CubicIn);
                        await view.ScaleTo(1, SCALE_BACK_MS, Easing.CubicOut);
                    }
                    else if (this.AnimationType == AnimationType.Rotate)
                    {
                        await view.RotateTo(360, SCALE_BACK_MS);
                        // Going back to 0 lets the next tap turn the view a full circle again.
                        // Otherwise Rotation would already be 360, and RotateTo(360) would have
                        // nothing left to do.
                        view.Rotation = 0;
                    }
                    else if (this.AnimationType == AnimationType.FlipHorizontal)
                    {
                        await view.RotateYTo(90, 200);
                        await view.RotateYTo(0, 200);
                    }
                    else if (this.AnimationType == AnimationType.FlipVertical)
                    {
                        await view.RotateXTo(90, 200);
                        await view.RotateXTo(0, 200);
                    }
                    else if (this.AnimationType == AnimationType.Shake)
                    {
                        await view.TranslateTo(-15, 0, 50);
                        await view.TranslateTo(15, 0, 50);
                        await view.TranslateTo(-10, 0, 50);
                        await view.TranslateTo(10, 0, 50);
                        await view.TranslateTo(-5, 0, 50);
                        await view.TranslateTo(5, 0, 50);
                        // The shake ends at +5, so this puts the view back at its resting
                        // position.
                        view.TranslationX = 0;
                    }
                }
                finally
                {
                    // Clears the flag even if an animation throws, so later taps are not blocked
                    // for good.
                    _isAnimating = false;
                }
            });

            // A null Command, or CanExecute returning false, skips execution, but Tapped is still
            // raised.
            if (Command?.CanExecute(CommandParameter) ?? false)
            {
                Command?.Execute(CommandParameter);
            }
            System.Diagnostics.Debug.WriteLine(CommandParameter);
            Tapped?.Invoke(sender, e);
        }

        /// <summary>
        /// Forwards the view's BindingContextChanged event to the override below.
        /// </summary>
        void OnBindingContextChanged(object sender, System.EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Copies the view's binding context onto the behavior, so bindings on Command and
            // CommandParameter resolve against the same source as the view.
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
