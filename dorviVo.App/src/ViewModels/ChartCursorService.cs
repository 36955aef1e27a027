/*
 * Plain data carriers for chart cursor interaction: two event-argument types that each hold one
 * double position fixed at construction (one for movement, one for release), and a settable holder
 * that pairs a mouse point, a chart point and a LiveCharts core location.
 */
using LiveCharts;
using LiveCharts.Charts;
using System;
using System.Windows;
using System.Windows.Controls;

namespace dorviVo.App.ViewModels
{
    public class CursorMovedEventArgs : EventArgs
    {
        public double NewPosition { get; }

        public CursorMovedEventArgs(double newPosition)
        {
            NewPosition = newPosition;
        }
    }

    public class CursorReleasedEventArgs : EventArgs
    {
        public double Position { get; }

        public CursorReleasedEventArgs(double position)
        {
            Position = position;
        }
    }

    public class ChartCoordinates
    {
        public Point MousePoint { get; set; }
        public Point ChartPoint { get; set; }
        public LiveCharts.Dtos.CorePoint ChartLocation { get; set; }
    }
}
