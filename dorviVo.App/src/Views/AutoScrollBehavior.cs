/*
 * Defines an attached boolean property whose change callback scrolls a TestDetailView's comment
 * text box into view while that box has keyboard focus. Any other target object is ignored, so
 * setting the property elsewhere only stores the value.
 */
using System.Windows;

namespace dorviVo.App.Views
{
    public static class AutoScrollBehavior
    {
        public static readonly DependencyProperty AutoScrollProperty =
            DependencyProperty.RegisterAttached("AutoScroll", typeof(bool), typeof(AutoScrollBehavior), new PropertyMetadata(false, AutoScrollPropertyChanged));

        public static void AutoScrollPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The callback runs on every value change, in either direction, so toggling the
            // property is what triggers the scroll.
            if (!(obj is TestDetailView view))
            {
                return;
            }
            
            if (view.mCommentTextBox.IsFocused)
            {
                view.mCommentTextBox.BringIntoView();
            }
        }

        public static bool GetAutoScroll(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollProperty);
        }

        public static void SetAutoScroll(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollProperty, value);
        }
    }
}
