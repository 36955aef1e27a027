using System;

namespace dorviVo.App.ViewModels
{
    /// <summary>
    /// Old and new value of a changed value, e.g. the offset of a test.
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
