/*
 * Drives a time-limited animation from WPF's CompositionTarget.Rendering. Start attaches the
 * handler and resets the counters. Each new frame raises FrameRendering with the elapsed time, the
 * time since the previous frame and their fraction of the duration. The first frame at or past the
 * duration stops the timer and raises Complete with the elapsed time and frame count. Calling
 * Start while running restarts from zero.
 */
using System;
using System.Windows.Media;

namespace solrarel
{
    public class FrameRenderingEventArgs : EventArgs
    {
        public TimeSpan FrameTime { get; private set; }

        public TimeSpan TimeBetweenFrames { get; private set; }

        /// <summary>
        /// Ranges from 0 up to just under 1, as it is only computed for frames before the duration
        /// ends.
        /// </summary>
        public double TimeRatio { get; private set; }

        public FrameRenderingEventArgs(TimeSpan frameTime, TimeSpan timeBetweenFrames, double timeRatio)
        {
            FrameTime = frameTime;
            TimeBetweenFrames = timeBetweenFrames;
            TimeRatio = timeRatio;
        }
    }

    public class FrameTimerCompleteEventArgs : EventArgs
    {
        public TimeSpan TotalTime { get; private set; }

        /// <summary>
        /// Counts only frames that raised FrameRendering, not the final frame that triggered
        /// completion.
        /// </summary>
        public long TotalFrames { get; private set; }

        public FrameTimerCompleteEventArgs(TimeSpan totalTime, long totalFrames)
        {
            TotalTime = totalTime;
            TotalFrames = totalFrames;
        }
    }

    public class FrameTimer
    {
        private EventHandler ctrCallback;
        private TimeSpan duration;

        private TimeSpan firstCallTime;
        private TimeSpan mostRecentCallTime;
        private long totalFrames;
        public object Tag = null;

        private bool running;

        public event FrameRenderingEventHandler FrameRendering;
        public event FrameTimerCompleteEventHandler Complete;

        public event EventHandler Init;


        public FrameTimer()
        {
            // The delegate is created once and kept, so Stop can remove the same instance from
            // Rendering.
            this.ctrCallback = new EventHandler(OnRendering);
        }

        public void Start(TimeSpan duration)
        {
            if (this.running)
            {
                this.Stop();
            }

            this.duration = duration;

            CompositionTarget.Rendering += this.ctrCallback;

            this.firstCallTime = TimeSpan.Zero;
            this.mostRecentCallTime = TimeSpan.Zero;
            this.totalFrames = 0;

            this.running = true;
            // Init is raised after the state is reset and the handler attached, so subscribers see
            // a running timer.
            this.Init?.Invoke(this, new EventArgs());
        }

        public void Stop()
        {
            if (!this.running)
            {
                return;
            }

            this.running = false;

            CompositionTarget.Rendering -= this.ctrCallback;

            this.duration = TimeSpan.Zero;

            this.firstCallTime = TimeSpan.Zero;
            this.mostRecentCallTime = TimeSpan.Zero;
            this.totalFrames = 0;
        }

        private void OnRendering(object sender, EventArgs e)
        {
            // The RenderingTime argument might have the same value as the last call. 
            // WPF will sometimes call the CompositionTarget.Rendering event multiple 
            // times per frame.
            RenderingEventArgs renderingEvent = (RenderingEventArgs)e;
            if (this.mostRecentCallTime == renderingEvent.RenderingTime)
            {
                return;
            }

            TimeSpan time = TimeSpan.Zero;

            // Calculate the time between frames
            if (this.firstCallTime == TimeSpan.Zero)
            {
                // The first rendered frame sets the origin, so its frameTime is zero and its
                // timeBetweenFrames equals the raw RenderingTime, since mostRecentCallTime is
                // still zero.
                time = this.firstCallTime = renderingEvent.RenderingTime;
            }
            else
            {
                time = renderingEvent.RenderingTime;
            }

            TimeSpan frameTime = (time - this.firstCallTime);
            TimeSpan timeBetweenFrames = (time - this.mostRecentCallTime);

            this.mostRecentCallTime = time;

            // If we don't draw any frames during the animation interval (e.g. because of 
            // a Pause, etc) we shouldn't signal completion.
            if (frameTime < this.duration)
            {
                // For example, with a duration of 500 ms, a frame 125 ms after the first gives a
                // ratio of 0.25. A zero duration sends the first frame straight to completion, so
                // this division never sees zero.
                double timeRatio = frameTime.TotalMilliseconds / this.duration.TotalMilliseconds;

                this.FrameRendering?.Invoke(this, new FrameRenderingEventArgs(frameTime, timeBetweenFrames, timeRatio));

                this.totalFrames++;
            }
            else
            {
                // The count is read before Stop, because Stop resets totalFrames to zero.
                long totalFrames = this.totalFrames;

                this.Stop();

                this.Complete?.Invoke(this, new FrameTimerCompleteEventArgs(frameTime, totalFrames));
            }
        }
    }
}
