using System;
using System.Windows.Media.Animation;

namespace dorviVo.App.ViewModels
{
    /// <summary>
    /// Wraps the root clock of a timeline so that it can be played, paused and moved as one.
    /// The clock is created paused at its begin.
    /// </summary>
    internal class ClockGroupWrapper
    {
        public ClockGroupWrapper(ParallelTimeline timeline)
        {
            Clock = timeline.CreateClock();
            Clock.Controller.Begin();
            Clock.Controller.Pause();
        }

        /// <summary>
        /// The root clock; its children are the clocks of the timeline's children.
        /// </summary>
        public ClockGroup Clock { get; }

        public TimeSpan CurrentTime => Clock.CurrentTime ?? TimeSpan.Zero;

        public void Seek(TimeSpan position)
        {
            Clock.Controller.Seek(position, TimeSeekOrigin.BeginTime);
        }

        public void Play()
        {
            Clock.Controller.Resume();
        }

        public void Pause()
        {
            Clock.Controller.Pause();
        }
    }
}
