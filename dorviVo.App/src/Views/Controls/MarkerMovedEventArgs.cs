/*
 * Immutable event data carrying which marker moved and its new position, both fixed at
 * construction.
 */
using System;

namespace dorviVo.App.Views.Controls
{
    public class MarkerMovedEventArgs : EventArgs
    {
        public MarkerType Type { get; }
        public double Position { get; }
        public MarkerMovedEventArgs(MarkerType type, double position)
        {
            Type = type;
            Position = position;
        }
    }
}
