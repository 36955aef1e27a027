/*
 * Keeps the content at the bottom of a ScrollViewer in place when the viewer's height changes, as
 * if the list were anchored at its lower edge. Setting the attached property to true subscribes a
 * SizeChanged handler and setting it to false removes it. The handler then shifts the vertical
 * offset by the amount the height shrank or grew.
 */
namespace dorviVo.App.Views.Behaviors
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Gibt die Möglichkeit ein ScrollViewer so zu verhalten als wäre die angezeigte Liste unten
    /// verankert wenn sich die Anzeigehöhe ändert.
    /// </summary>
    public static class ScrollViewerBehavior
    {
        public static readonly DependencyProperty IsResizeRelativeToBottomProperty = DependencyProperty.RegisterAttached(
            "IsResizeRelativeToBottom",
            typeof(bool),
            typeof(ScrollViewerBehavior),
            new FrameworkPropertyMetadata(OnIsResizeRelativeToBottomChanged));

        /// <summary>
        /// The target must be a ScrollViewer or the cast throws. The callback runs only when the
        /// value actually changes, so setting true twice does not subscribe twice.
        /// </summary>
        private static void OnIsResizeRelativeToBottomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)d;
            if ((bool)e.NewValue)
            {
                scrollViewer.SizeChanged += OnScrollViewerSizeChanged;
            }
            else
            {
                scrollViewer.SizeChanged -= OnScrollViewerSizeChanged;
            }
        }

        private static void OnScrollViewerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;

            if (!e.HeightChanged)
            {
                return;
            }

            // ViewportHeight cancels out of these steps, leaving new offset = VerticalOffset +
            // previous height - new height. For example, offset 100 with the height shrinking from
            // 400 to 300 scrolls to 200, keeping the bottom content where it was.
            double oldBelowFold = scrollViewer.ViewportHeight - scrollViewer.VerticalOffset - e.PreviousSize.Height;
            double oldScrollableHeight = scrollViewer.ViewportHeight - oldBelowFold;

            double newScrollableHeight =
                oldScrollableHeight
                - e.NewSize.Height;

            scrollViewer.ScrollToVerticalOffset(newScrollableHeight);
        }

        public static bool GetIsResizeRelativeToBottom(ScrollViewer target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            return (bool)target.GetValue(IsResizeRelativeToBottomProperty);
        }

        public static void SetIsResizeRelativeToBottom(ScrollViewer target, bool value)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            target.SetValue(IsResizeRelativeToBottomProperty, value);
        }
    }
}
