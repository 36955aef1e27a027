/*
 * Defines two immutable event-argument types: one hands listeners a WPF media clock paired with an
 * animation clock, the other reports a delay before and after a change. Both are filled only
 * through their constructors.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using GalaSoft.MvvmLight.Command;

using OpenCvSharp;

namespace dorviVo.App.ViewModels
{
    public class ClockChangedEventArgs : EventArgs
    {
        public MediaClock VideoClock { get; }
        public AnimationClock SoleDataClock { get; }

        /// <summary>
        /// Both clocks are stored as given, without null checks.
        /// </summary>
        public ClockChangedEventArgs(MediaClock videoClock, AnimationClock soleDataClock)
        {
            VideoClock = videoClock;
            SoleDataClock = soleDataClock;
        }
    }

    public class TimelineChangedEventArgs : EventArgs
    {
        public TimeSpan OldSoleDelay { get; }
        public TimeSpan NewSoleDelay { get; }

        public TimelineChangedEventArgs(TimeSpan oldSoleDelay, TimeSpan newSoleDelay)
        {
            OldSoleDelay = oldSoleDelay;
            NewSoleDelay = newSoleDelay;
        }
    }
}
