using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace solrarel
{
    /// <summary>
    /// Shrinks a window towards its centre before it goes away. A window that implements
    /// IVirtualMinimizeWindow shows a snapshot of its content while it shrinks, so its real
    /// controls are not laid out at every step.
    /// </summary>
    public static class WindowVirtualMinimizer
    {
        private static readonly TimeSpan kDuration = TimeSpan.FromMilliseconds(200);
        private static readonly TimeSpan kStep = TimeSpan.FromMilliseconds(15);

        private static readonly HashSet<Window> _minimizing = new HashSet<Window>();

        /// <summary>
        /// Runs on the window's dispatcher and returns at once; completion runs when the window has
        /// shrunk to nothing, before EndVirtualMinimize. A second call for a window that is still
        /// shrinking is ignored, so completion runs once.
        /// </summary>
        public static void Minimize(Window window, Action completion)
        {
            if (!_minimizing.Add(window))
                return;

            var virtualWindow = window as IVirtualMinimizeWindow;
            virtualWindow?.BeginVirtualMinimize();

            double left = window.Left;
            double top = window.Top;
            double width = window.ActualWidth;
            double height = window.ActualHeight;
            // The window has to be allowed below its minimum size while it shrinks.
            window.MinWidth = 0;
            window.MinHeight = 0;

            DateTime start = DateTime.UtcNow;
            var timer = new DispatcherTimer(DispatcherPriority.Render, window.Dispatcher) { Interval = kStep };
            timer.Tick += (sender, e) =>
            {
                double progress = Math.Min(1.0, (DateTime.UtcNow - start).TotalMilliseconds / kDuration.TotalMilliseconds);
                double scale = 1.0 - progress;

                window.Width = width * scale;
                window.Height = height * scale;
                window.Left = left + width * progress / 2;
                window.Top = top + height * progress / 2;

                if (progress >= 1.0)
                {
                    timer.Stop();
                    _minimizing.Remove(window);
                    completion?.Invoke();
                    virtualWindow?.EndVirtualMinimize();
                }
            };
            timer.Start();
        }
    }
}
