using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Communicator;
using GalaSoft.MvvmLight.Command;

using OpenCvSharp;

using garrovan.App.Commands;
using garrovan.App.Controls;
using garrovan.App.Views;
using garrovan.Base;
using garrovan.Base.Core;
using garrovan.Base.Core.Image.Filters;
using garrovan.Base.Core.Services;
using garrovan.Base.Core.Settings;
using garrovan.Base.Enums;
using garrovan.Base.Helpers;
using garrovan.Base.Operations.Benchmarking;
using garrovan.Base.Views;
using garrovan.Jobs;
using garrovan.Session.Data.Core;
using garrovan.IxlaLio;
using garrovan.IxlaLio.Dexter;
using garrovan.IxlaLio.Dexter.Settings;
using garrovan.VideoPlayer;

namespace dorviVo.App.ViewModels
{
    public class ClockChangedEventArgs : EventArgs
    {
        public MediaClock VideoClock { get; }
        public AnimationClock SoleDataClock { get; }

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
