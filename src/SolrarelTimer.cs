/*
 * Wraps DispatcherTimer so ticks run on the UI dispatcher. A static list keeps a reference to
 * every timer until a one-shot timer fires or InvalidateTimers clears them all. The handler and
 * Start, Stop and Invalidate all lock on the instance, so a tick never overlaps a state change.
 * After Invalidate drops the inner timer, Start and Stop do nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace solrarel {
    public class SolrarelTimer {
        /// <summary>
        /// With autoStart false the caller must call Start, or the timer never ticks.
        /// </summary>
        public static SolrarelTimer RegisterTimer(TimeSpan interval, EventHandler eventHandler, DispatcherPriority priority, bool recurring, bool autoStart = true) {
            var result = new SolrarelTimer(interval,eventHandler,priority,recurring);
            if(autoStart)
                result.Start();
            return result;
            
        }
        
        private SolrarelTimer(TimeSpan interval, EventHandler eventHandler, DispatcherPriority priority, bool recurring) {
            Recurring = recurring;
            _handler = eventHandler;
            // This dereferences UIApp.Current, so a timer can only be created once the UI app
            // exists.
            _timer = new DispatcherTimer(interval,priority,_InternalHandler,Solrarel.UIDependencies.UIApp.Current.Dispatcher);
            lock(_timers)
                _timers.Add(this);
        }
 
        private void _InternalHandler(Object sender, EventArgs args) {
            lock(this)
                _handler(this,EventArgs.Empty);
            // A one-shot timer stops itself and removes itself from the registry after its first
            // tick, which drops the list's reference to it.
            if(!Recurring) {
                lock(_timers) {
                    Invalidate();
                    _timers.Remove(this);
                }
            }
        }
 
        /// <summary>
        /// This stops the timer for good. The registry entry stays until the timer fires or
        /// InvalidateTimers runs.
        /// </summary>
        public void Invalidate() {
            lock(this) {
                if(_timer != null) {
                    _timer.Stop();
                    _timer = null;
                }
            }
        }
 
        public void Stop() {
            lock(this) {
                if(_timer != null) {
                    _timer.Stop();
                }
            }
        }
 
        public void Start() {
            lock(this) {
                if(_timer != null) {
                    _timer.Start();
                }
            }
        }
 
        /// <summary>
        /// This stops every registered timer and empties the registry, recurring ones included.
        /// </summary>
        public static void InvalidateTimers() {
            lock(_timers) {
                _timers.ForEach(timer=>timer.Invalidate());
                _timers.RemoveAll(timer=>true);
            }
        }
 
        public bool Recurring { get; private set; }
 
        EventHandler _handler;
        DispatcherTimer _timer;
        static List<SolrarelTimer> _timers = new List<SolrarelTimer>();
    }
}
