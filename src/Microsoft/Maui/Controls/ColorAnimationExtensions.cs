/*
 * Fades the text color of seven text controls toward a target color over time and reports through
 * a task when the fade ends. Each static class serves one control type with the same steps.
 * TextColorTo checks its arguments and replaces a null TextColor with transparent. It then builds
 * one parent Animation holding four child animations, one per color channel, and commits it on the
 * control. Each child rereads the control's current color at every tick and swaps in only its own
 * channel, so the four children can write the same property without undoing each other. The task
 * completes true from the finish callback, or false if building or committing throws an
 * ArgumentException.
 */
using CommunityToolkit.Maui.Core.Extensions;
using System;
using System.Threading.Tasks;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// Holds the Button overload of TextColorTo and the four per-channel helpers it combines into
    /// one Animation.
    /// </summary>
    internal static class ColorAnimationExtensions_Button
    {
        /// <summary>
        /// Animates the color of an ITextStyle.
        /// </summary>
        /// <param name="element">The label.</param>
        /// <param name="color">The target color.</param>
        /// <param name="rate">Rate of the animation.</param>
        /// <param name="length">Length of the animation in ms.</param>
        /// <param name="easing">The easing function or null, if you want to use the default linear one.</param>
        /// <returns>Returns a Task.</returns>
        public static Task<bool> TextColorTo(this Button element, Graphics.Color color, uint rate = 16, uint length = 250, Easing? easing = null)
        {
            // The null checks sit before the try block, so an ArgumentNullException reaches the
            // caller and does not become a false result, even though it derives from
            // ArgumentException.
            _ = element ?? throw new ArgumentNullException(nameof(element));
            _ = color ?? throw new ArgumentNullException(nameof(color));

            // This check is also outside the try, so a control that is not an ITextStyle makes the
            // method throw instead of returning false.
            if (element is not ITextStyle textElement)
            {
                throw new ArgumentException("Element must implement ITextStyle", nameof(element));
            }

            // A null TextColor is replaced with transparent on the control itself before any
            // helper runs. Each helper reads element.TextColor's channels for its start value, and
            // each tick calls a With method on it, so neither may find null. With this default, a
            // fade starts from alpha 0.
            var startColor = (element.TextColor ??= Colors.Transparent);
            // The completion source turns the callback-based Commit into a Task<bool> that is
            // returned at once and completed later from the finish callback.
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                // Each Add(0, 1, child) stretches the child over the whole parent run, so all four
                // channels move together under the same length and easing. For example, red going
                // from 0.2 to 1.0 over 250 ms with linear easing reads 0.6 at 125 ms.
                var animation = new Animation();
                animation.Add(0, 1, CreateColorRedAnimation(element, color.Red));
                animation.Add(0, 1, CreateColorGreenAnimation(element, color.Green));
                animation.Add(0, 1, CreateColorBlueAnimation(element, color.Blue));
                animation.Add(0, 1, CreateColorAlphaAnimation(element, color.Alpha));
                // Commit starts the animation on the control under the name "TextColorTo", ticking
                // about every rate ms for length ms. With the defaults of 16 and 250, that is
                // roughly 15 to 16 frames.
                animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) =>
                {
                    // The callback ignores both of its arguments, so the task completes true
                    // whenever the callback runs.
                    tcs.SetResult(true);
                });
            }
            catch(ArgumentException)
            {
                // Only an ArgumentException thrown while building or committing lands here. The
                // returned task is then already complete with false.
                tcs.SetResult(false);
            }

            // The caller gets the task before any frame has run. Awaiting it waits for the finish
            // callback or the catch above.
            return tcs.Task;
        }

        /// <summary>
        /// The start value is the red channel read now, at creation. Each tick rereads the whole
        /// current color and replaces only red, keeping green, blue and alpha as the sibling
        /// animations last left them.
        /// </summary>
        internal static Animation CreateColorRedAnimation(Button element, float targetRed) =>
            new(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

        /// <summary>
        /// Same pattern for green: the start value is read at creation, and the tick value replaces
        /// green alone.
        /// </summary>
        internal static Animation CreateColorGreenAnimation(Button element, float targetGreen) =>
            new(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

        /// <summary>
        /// Same pattern for blue, built the same way as the red and green helpers.
        /// </summary>
        internal static Animation CreateColorBlueAnimation(Button element, float targetBlue) =>
            new(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

        /// <summary>
        /// Same pattern for alpha, except that the tick value, a double, is cast to float before
        /// WithAlpha.
        /// </summary>
        internal static Animation CreateColorAlphaAnimation(Button element, float targetAlpha) =>
            new(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
    }

    /// <summary>
    /// DatePicker overload. It follows the same steps as the Button class: the argument checks
    /// throw outside the try, a null TextColor becomes transparent, and four channel animations run
    /// under one Commit.
    /// </summary>
    internal static class ColorAnimationExtensions_DatePicker
    {
        /// <summary>
        /// Animates the color of an ITextStyle.
        /// </summary>
        /// <param name="element">The label.</param>
        /// <param name="color">The target color.</param>
        /// <param name="rate">Rate of the animation.</param>
        /// <param name="length">Length of the animation in ms.</param>
        /// <param name="easing">The easing function or null, if you want to use the default linear one.</param>
        /// <returns>Returns a Task.</returns>
        public static Task<bool> TextColorTo(this DatePicker element, Graphics.Color color, uint rate = 16, uint length = 250, Easing? easing = null)
        {
            _ = element ?? throw new ArgumentNullException(nameof(element));
            _ = color ?? throw new ArgumentNullException(nameof(color));

            if (element is not ITextStyle textElement)
            {
                throw new ArgumentException("Element must implement ITextStyle", nameof(element));
            }

            // The transparent default must be set before the helpers below read
            // element.TextColor's channels as their start values.
            var startColor = (element.TextColor ??= Colors.Transparent);
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                var animation = new Animation();
                animation.Add(0, 1, CreateColorRedAnimation(element, color.Red));
                animation.Add(0, 1, CreateColorGreenAnimation(element, color.Green));
                animation.Add(0, 1, CreateColorBlueAnimation(element, color.Blue));
                animation.Add(0, 1, CreateColorAlphaAnimation(element, color.Alpha));
                // The result is true once the finish callback runs, or false only if an
                // ArgumentException is thrown inside the try.
                animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) =>
                {
                    tcs.SetResult(true);
                });
            }
            catch (ArgumentException)
            {
                tcs.SetResult(false);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Each DatePicker helper captures the channel's current value as its start and rewrites
        /// only that channel on every tick.
        /// </summary>
        internal static Animation CreateColorRedAnimation(DatePicker element, float targetRed) =>
            new(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

        internal static Animation CreateColorGreenAnimation(DatePicker element, float targetGreen) =>
            new(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

        internal static Animation CreateColorBlueAnimation(DatePicker element, float targetBlue) =>
            new(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

        internal static Animation CreateColorAlphaAnimation(DatePicker element, float targetAlpha) =>
            new(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
    }

    /// <summary>
    /// Editor overload, with the same checks, transparent default and four-channel Animation as the
    /// Button class.
    /// </summary>
    internal static class ColorAnimationExtensions_Editor
    {
        /// <summary>
        /// Animates the color of an ITextStyle.
        /// </summary>
        /// <param name="element">The label.</param>
        /// <param name="color">The target color.</param>
        /// <param name="rate">Rate of the animation.</param>
        /// <param name="length">Length of the animation in ms.</param>
        /// <param name="easing">The easing function or null, if you want to use the default linear one.</param>
        /// <returns>Returns a Task.</returns>
        public static Task<bool> TextColorTo(this Editor element, Graphics.Color color, uint rate = 16, uint length = 250, Easing? easing = null)
        {
            _ = element ?? throw new ArgumentNullException(nameof(element));
            _ = color ?? throw new ArgumentNullException(nameof(color));

            if (element is not ITextStyle textElement)
            {
                throw new ArgumentException("Element must implement ITextStyle", nameof(element));
            }

            // Replacing a null color here lets the per-channel helpers read Red, Green, Blue and
            // Alpha without a null.
            var startColor = (element.TextColor ??= Colors.Transparent);
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                var animation = new Animation();
                animation.Add(0, 1, CreateColorRedAnimation(element, color.Red));
                animation.Add(0, 1, CreateColorGreenAnimation(element, color.Green));
                animation.Add(0, 1, CreateColorBlueAnimation(element, color.Blue));
                animation.Add(0, 1, CreateColorAlphaAnimation(element, color.Alpha));
                // Committed under the name "TextColorTo" on the Editor, with the same rate, length
                // and easing handling as the other overloads.
                animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) =>
                {
                    tcs.SetResult(true);
                });
            }
            catch (ArgumentException)
            {
                tcs.SetResult(false);
            }

            return tcs.Task;
        }

        internal static Animation CreateColorRedAnimation(Editor element, float targetRed) =>
            new(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

        internal static Animation CreateColorGreenAnimation(Editor element, float targetGreen) =>
            new(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

        internal static Animation CreateColorBlueAnimation(Editor element, float targetBlue) =>
            new(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

        /// <summary>
        /// The alpha helper casts the double tick value to float; the other three pass it through
        /// unchanged.
        /// </summary>
        internal static Animation CreateColorAlphaAnimation(Editor element, float targetAlpha) =>
            new(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
    }

    /// <summary>
    /// Entry overload. Its steps match the Button class line for line, from the argument checks to
    /// the task result.
    /// </summary>
    internal static class ColorAnimationExtensions_Entry
    {
        /// <summary>
        /// Animates the color of an ITextStyle.
        /// </summary>
        /// <param name="element">The label.</param>
        /// <param name="color">The target color.</param>
        /// <param name="rate">Rate of the animation.</param>
        /// <param name="length">Length of the animation in ms.</param>
        /// <param name="easing">The easing function or null, if you want to use the default linear one.</param>
        /// <returns>Returns a Task.</returns>
        public static Task<bool> TextColorTo(this Entry element, Graphics.Color color, uint rate = 16, uint length = 250, Easing? easing = null)
        {
            _ = element ?? throw new ArgumentNullException(nameof(element));
            _ = color ?? throw new ArgumentNullException(nameof(color));

            if (element is not ITextStyle textElement)
            {
                throw new ArgumentException("Element must implement ITextStyle", nameof(element));
            }

            // The start color comes from the control after this assignment, so a missing color
            // fades from transparent.
            var startColor = (element.TextColor ??= Colors.Transparent);
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                var animation = new Animation();
                animation.Add(0, 1, CreateColorRedAnimation(element, color.Red));
                animation.Add(0, 1, CreateColorGreenAnimation(element, color.Green));
                animation.Add(0, 1, CreateColorBlueAnimation(element, color.Blue));
                animation.Add(0, 1, CreateColorAlphaAnimation(element, color.Alpha));
                // The task returned below stays incomplete until this callback fires after the
                // length has elapsed.
                animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) =>
                {
                    tcs.SetResult(true);
                });
            }
            catch (ArgumentException)
            {
                tcs.SetResult(false);
            }

            return tcs.Task;
        }

        internal static Animation CreateColorRedAnimation(Entry element, float targetRed) =>
            new(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

        internal static Animation CreateColorGreenAnimation(Entry element, float targetGreen) =>
            new(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

        internal static Animation CreateColorBlueAnimation(Entry element, float targetBlue) =>
            new(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

        internal static Animation CreateColorAlphaAnimation(Entry element, float targetAlpha) =>
            new(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
    }

    /// <summary>
    /// InputView overload, with the same flow as the other classes: checks, transparent default,
    /// four per-channel children and a true or false task result.
    /// </summary>
    internal static class ColorAnimationExtensions_InputView
    {
        /// <summary>
        /// Animates the color of an ITextStyle.
        /// </summary>
        /// <param name="element">The label.</param>
        /// <param name="color">The target color.</param>
        /// <param name="rate">Rate of the animation.</param>
        /// <param name="length">Length of the animation in ms.</param>
        /// <param name="easing">The easing function or null, if you want to use the default linear one.</param>
        /// <returns>Returns a Task.</returns>
        public static Task<bool> TextColorTo(this InputView element, Graphics.Color color, uint rate = 16, uint length = 250, Easing? easing = null)
        {
            _ = element ?? throw new ArgumentNullException(nameof(element));
            _ = color ?? throw new ArgumentNullException(nameof(color));

            if (element is not ITextStyle textElement)
            {
                throw new ArgumentException("Element must implement ITextStyle", nameof(element));
            }

            // Both the default and the start values of the helpers come from this element's
            // TextColor property.
            var startColor = (element.TextColor ??= Colors.Transparent);
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                var animation = new Animation();
                animation.Add(0, 1, CreateColorRedAnimation(element, color.Red));
                animation.Add(0, 1, CreateColorGreenAnimation(element, color.Green));
                animation.Add(0, 1, CreateColorBlueAnimation(element, color.Blue));
                animation.Add(0, 1, CreateColorAlphaAnimation(element, color.Alpha));
                // Each of the four children spans the full run, so all channels reach their
                // targets together at the end.
                animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) =>
                {
                    tcs.SetResult(true);
                });
            }
            catch (ArgumentException)
            {
                tcs.SetResult(false);
            }

            return tcs.Task;
        }

        internal static Animation CreateColorRedAnimation(InputView element, float targetRed) =>
            new(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

        internal static Animation CreateColorGreenAnimation(InputView element, float targetGreen) =>
            new(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

        internal static Animation CreateColorBlueAnimation(InputView element, float targetBlue) =>
            new(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

        internal static Animation CreateColorAlphaAnimation(InputView element, float targetAlpha) =>
            new(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
    }

    /// <summary>
    /// Label overload, built the same way as the other six classes.
    /// </summary>
    internal static class ColorAnimationExtensions_Label
    {
        /// <summary>
        /// Animates the color of an ITextStyle.
        /// </summary>
        /// <param name="element">The label.</param>
        /// <param name="color">The target color.</param>
        /// <param name="rate">Rate of the animation.</param>
        /// <param name="length">Length of the animation in ms.</param>
        /// <param name="easing">The easing function or null, if you want to use the default linear one.</param>
        /// <returns>Returns a Task.</returns>
        public static Task<bool> TextColorTo(this Label element, Graphics.Color color, uint rate = 16, uint length = 250, Easing? easing = null)
        {
            _ = element ?? throw new ArgumentNullException(nameof(element));
            _ = color ?? throw new ArgumentNullException(nameof(color));

            if (element is not ITextStyle textElement)
            {
                throw new ArgumentException("Element must implement ITextStyle", nameof(element));
            }

            // A Label with no text color gets transparent here, so its fade starts from alpha 0.
            var startColor = (element.TextColor ??= Colors.Transparent);
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                var animation = new Animation();
                animation.Add(0, 1, CreateColorRedAnimation(element, color.Red));
                animation.Add(0, 1, CreateColorGreenAnimation(element, color.Green));
                animation.Add(0, 1, CreateColorBlueAnimation(element, color.Blue));
                animation.Add(0, 1, CreateColorAlphaAnimation(element, color.Alpha));
                // Completion, and not failure, is signalled through this callback; failures thrown
                // inside the try end in the catch below.
                animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) =>
                {
                    tcs.SetResult(true);
                });
            }
            catch (ArgumentException)
            {
                tcs.SetResult(false);
            }

            return tcs.Task;
        }

        internal static Animation CreateColorRedAnimation(Label element, float targetRed) =>
            new(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

        internal static Animation CreateColorGreenAnimation(Label element, float targetGreen) =>
            new(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

        internal static Animation CreateColorBlueAnimation(Label element, float targetBlue) =>
            new(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

        internal static Animation CreateColorAlphaAnimation(Label element, float targetAlpha) =>
            new(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
    }

    /// <summary>
    /// Picker overload, which repeats the same checks, default and per-channel animation as the
    /// classes above.
    /// </summary>
    internal static class ColorAnimationExtensions_Picker
    {
        /// <summary>
        /// Animates the color of an ITextStyle.
        /// </summary>
        /// <param name="element">The label.</param>
        /// <param name="color">The target color.</param>
        /// <param name="rate">Rate of the animation.</param>
        /// <param name="length">Length of the animation in ms.</param>
        /// <param name="easing">The easing function or null, if you want to use the default linear one.</param>
        /// <returns>Returns a Task.</returns>
        public static Task<bool> TextColorTo(this Picker element, Graphics.Color color, uint rate = 16, uint length = 250, Easing? easing = null)
        {
            _ = element ?? throw new ArgumentNullException(nameof(element));
            _ = color ?? throw new ArgumentNullException(nameof(color));

            if (element is not ITextStyle textElement)
            {
                throw new ArgumentException("Element must implement ITextStyle", nameof(element));
            }

            // Setting the default before building the animation keeps the helpers from reading
            // channels of a null color.
            var startColor = (element.TextColor ??= Colors.Transparent);
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                var animation = new Animation();
                animation.Add(0, 1, CreateColorRedAnimation(element, color.Red));
                animation.Add(0, 1, CreateColorGreenAnimation(element, color.Green));
                animation.Add(0, 1, CreateColorBlueAnimation(element, color.Blue));
                animation.Add(0, 1, CreateColorAlphaAnimation(element, color.Alpha));
                // As in the other overloads, the finish callback sets the result to true
                // regardless of its arguments.
                animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) =>
                {
                    tcs.SetResult(true);
                });
            }
            catch (ArgumentException)
            {
                tcs.SetResult(false);
            }

            return tcs.Task;
        }

        internal static Animation CreateColorRedAnimation(Picker element, float targetRed) =>
            new(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

        internal static Animation CreateColorGreenAnimation(Picker element, float targetGreen) =>
            new(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

        internal static Animation CreateColorBlueAnimation(Picker element, float targetBlue) =>
            new(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

        /// <summary>
        /// Alpha for the Picker, cast to float like the other alpha helpers.
        /// </summary>
        internal static Animation CreateColorAlphaAnimation(Picker element, float targetAlpha) =>
            new(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
    }
}
