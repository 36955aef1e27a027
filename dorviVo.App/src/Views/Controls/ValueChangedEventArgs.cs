using System;

namespace dorviVo.App.Views.Controls
{
    /// <summary>
    /// Old and new value of the video offset, as the offset slider reports a move and the detail
    /// view model reports an offset set from the test.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public double OldValue { get; }
        public double NewValue { get; }
        public ValueChangedEventArgs(double oldValue, double newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
