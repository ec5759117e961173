/*
 * A finite state machine: a table maps each state and event to a handler returning the next state,
 * with per-event defaults used when the current state has no entry. ProcessEvent picks the
 * handler, runs it and stores its result under a lock, then, outside that lock, calls the new
 * state's notification handlers, the StateDidTransition event and an optional completion.
 * Registration and events may come from several threads; the transition tables are guarded by the
 * instance lock and the notification lists by their own dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solrarel.Diagnostics;

namespace solrarel
{
    /// <summary>
    /// A pretty generic class that implements a finite state machine.
    /// 
    /// This FSM supports attaching a state/event -> handler mapping to dictate state transitions and
    /// attaching a state -> notification handler mapping to dictate how notification when a state transition has occurred.
    /// The "notification handlers" are similar to Cocoa's NSNotificationCenter.
    /// 
    /// This FSM encapsulates logic that should generally only be modified by the FSM itself. As such,
    /// there are handler callbacks to modify the state directly. It is expected that all classes that use a
    /// FSM will add additional methods to modify the state which will directly call methods in the FSM.
    /// </summary>
    public class StateMachine<State, Event, Options> where State: IComparable, IFormattable where Event: IComparable, IFormattable
    {
        /// <summary>
        /// The name of this FSM for logging purposes
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// The current state of the FSM
        /// </summary>
        public State CurrentState { get; private set; }

        /// <summary>
        /// Whether or not to treat an unhandled event as fatal
        /// </summary>
        public bool RaiseExceptionOnUnhandledEvent { get; set; }

        /// <summary>
        /// Given the event and the options passed to ProcessEvent, a handler returns the next
        /// state, which may be the current one; it runs while CurrentState still holds the state
        /// being left.
        /// </summary>
        public delegate State StateTransitionHandler(Event evt, Options options);
        /// <summary>
        /// Called after every transition into the state it is registered for, including one from
        /// that same state.
        /// </summary>
        public delegate void NotificationHandler(State fromState, State toState);

        // maps states to possible event transitions defined by dictionaries
        // mapping possible events to their respective handler
        private Dictionary<State, Dictionary<Event, StateTransitionHandler>> _stateTransitions = new Dictionary<State, Dictionary<Event, StateTransitionHandler>>();

        // maps any event that does not have a registered transition for the current state
        // to its respective handler
        private Dictionary<Event, StateTransitionHandler> _defaultTransitions = new Dictionary<Event, StateTransitionHandler>();

        // maps states to a list of functions that want to be notified when the state transitions into
        // the specified state
        private Dictionary<State, List<NotificationHandler>> _notifications = new Dictionary<State, List<NotificationHandler>>();

        /// <summary>
        /// Passed per ProcessEvent call and run last, after the StateDidTransition event.
        /// </summary>
        public delegate void CompletionHandler(State fromState, State toState, Event onEvent, Options options);
        public delegate void StateDidTransitionDelegate(State from, State to, Event onEvent);

        /// <summary>
        /// Raised for every handled event, after the new state's notification handlers and outside
        /// any lock.
        /// </summary>
        public event StateDidTransitionDelegate StateDidTransition;

        // held from looking up an event's handler until the state it returns is stored
        private readonly object _transitionLock;

        /// <summary>
        /// An owner whose handlers take a lock of their own, and which sends events while holding it,
        /// passes that lock as transitionLock, so that the two are always taken in the same order.
        /// </summary>
        public StateMachine(String name, State initialState, bool raiseExceptionOnUnhandledEvent = false, object transitionLock = null)
        {
            this.Name = name;
            this.CurrentState = initialState;
            this.RaiseExceptionOnUnhandledEvent = raiseExceptionOnUnhandledEvent;
            // Without a shared lock each machine uses its own object, so its events are serialised
            // only among themselves.
            this._transitionLock = transitionLock ?? new object();
        }

        /**
         *  Generic Handler Registration
         **/

        /// <summary>
        /// Registers the given handler for the provided event.
        /// 
        /// State-specific handlers (where the input state exists as a key) will be
        /// the handler used when the state transition is decided. If it is not
        /// found in the state-specific transitions, then the default handler is used.
        /// If there is no default for the event either, the event goes unhandled (see ProcessEvent)
        /// </summary>
        public void RegisterStateTransitionHandler(State state, Event evt, StateTransitionHandler handler)
        {
            // The instance lock guards both transition tables; ProcessEvent takes it while looking
            // up a handler.
            lock(this)
            {
                this._StateTransitionsForState(state)[evt] = handler;
            }
        }

        /// <summary>
        /// Registers a state transition handler that will be used when no state-specific
        /// state transition is defined for an event.
        /// </summary>
        public void RegisterDefaultStateTransitionHandler(Event evt, StateTransitionHandler handler)
        {
            lock(this)
            {
                // A later registration for the same event replaces the earlier handler, as it does
                // per state above.
                this._defaultTransitions[evt] = handler;
            }
        }

        /// <summary>
        /// Registers a state/event transition from one state to another. the new state may or may not be the same
        /// as the previous state
        /// </summary>
        public void RegisterStateTransition(State fromState, Event evt, State toState)
        {
            lock(this)
            {
                // Wraps the fixed target state in a handler; the lock on this is re-entrant, so
                // taking it again inside the called method is allowed.
                this.RegisterStateTransitionHandler(fromState, evt, (thisEvt, options) => toState);
            }
        }


        /// <summary>
        /// Registers a default handler when there is no state-specific transition for an event.
        /// </summary>
        public void RegisterDefaultStateTransition(Event evt, State toState)
        {
            lock(this)
            {
                this.RegisterDefaultStateTransitionHandler(evt, (e, options) => toState);
            }
        }

        /// <summary>
        /// Registers an event handler that will be called when the state machine transitions to the
        /// specified state.
        /// </summary>
        public void RegisterNotificationHandlerForState(State state, NotificationHandler handler)
        {
            // Notification lists have their own lock, apart from the transition tables, so adding
            // a listener never waits while a transition handler runs.
            lock(this._notifications)
            {
                List<NotificationHandler> notificationHandlers;

                // The first handler for a state creates its list; a handler added twice is called
                // twice.
                if(!this._notifications.TryGetValue(state, out notificationHandlers))
                {
                    notificationHandlers = new List<NotificationHandler>();
                    this._notifications[state] = notificationHandlers;
                }

                notificationHandlers.Add(handler);
            }
        }

        public void UnregisterNotificationHandlerForState(State state, NotificationHandler handler)
        {
            lock(this._notifications)
            {
                List<NotificationHandler> notificationHandlers;

                if(this._notifications.TryGetValue(state, out notificationHandlers))
                {
                    // Remove drops only the first matching entry; an unknown state or handler is
                    // ignored.
                    notificationHandlers.Remove(handler);
                }
            }
        }


        /**
         *  Event Processing
         **/

        public void ProcessEvent(Event evt)
        {
            // Options gets its default, which is null when Options is a reference type.
            this.ProcessEvent(evt, default(Options), null);
        }

        public void ProcessEvent(Event evt, Options options)
        {
            this.ProcessEvent(evt, options, null);
        }

        /// <summary>
        /// Moves to the state returned by the handler registered for the current state and event, else by
        /// the default handler for the event. The handler runs while CurrentState is still the state being
        /// left; then the notification handlers of the new state, StateDidTransition and the completion are
        /// called, in that order, also when the new state is the old one. An event without a handler leaves
        /// the state as it is and throws when RaiseExceptionOnUnhandledEvent is set.
        /// Looking up the handler, running it and storing its state is one step: an event sent from another
        /// thread meanwhile waits, and is then judged against the new state.
        /// </summary>
        public void ProcessEvent(Event evt, Options options, CompletionHandler completion)
        {
            State fromState;
            State toState;
            StateTransitionHandler handler = null;
            Dictionary<Event, StateTransitionHandler> transitions;

            lock(this._transitionLock)
            {
                lock(this)
                {
                    fromState = this.CurrentState;
                    // A state-specific handler wins; the default table is used when the state has
                    // no table or its table lacks this event.
                    if(!this._stateTransitions.TryGetValue(fromState, out transitions) || !transitions.TryGetValue(evt, out handler))
                    {
                        this._defaultTransitions.TryGetValue(evt, out handler);
                    }
                }

                // With no handler at all the state does not change and no notifications run; the
                // case is logged before any exception is thrown.
                if(handler == null)
                {
                    this._NoTransitionsForStateAndEvent(fromState, evt);
                    if(this.RaiseExceptionOnUnhandledEvent)
                    {
                        throw new InvalidOperationException($"State machine {this.Name} has no transition for event {evt} on state {fromState}.");
                    }
                    return;
                }

                // The handler runs inside _transitionLock but outside the instance lock, so it may
                // register transitions; a ProcessEvent it calls on the same thread re-enters the
                // lock, and the state stored afterwards here is the one this outer handler
                // returned.
                toState = handler(evt, options);
                this.CurrentState = toState;
            }

            // Handlers are copied under the lock and called after it is released, so one may add
            // or remove handlers, itself included, while the copy is walked.
            NotificationHandler[] notificationHandlers = new NotificationHandler[0];
            lock(this._notifications)
            {
                List<NotificationHandler> registered;
                if(this._notifications.TryGetValue(toState, out registered))
                {
                    notificationHandlers = registered.ToArray();
                }
            }

            foreach(NotificationHandler notify in notificationHandlers)
            {
                notify(fromState, toState);
            }

            // These calls run after _transitionLock is released, so an event from another thread
            // may already have moved CurrentState past toState.
            this.StateDidTransition?.Invoke(fromState, toState, evt);
            completion?.Invoke(fromState, toState, evt, options);
        }

        /// <summary>
        /// Private method that returns the internal dictionary of event -> handler mappings
        /// for the specified state. If there is no event dictionary for the state,
        /// it is initialized with an empty dictionary and installed on the internal
        /// state dictionary.
        /// </summary>
        private Dictionary<Event, StateTransitionHandler> _StateTransitionsForState(State state)
        {
            Dictionary<Event, StateTransitionHandler> dictionary = null;

            // Callers must hold the instance lock, since this may add a table for the state.
            if(!_stateTransitions.TryGetValue(state, out dictionary))
            {
                dictionary = new Dictionary<Event, StateTransitionHandler>();
                _stateTransitions[state] = dictionary;
            }

            return dictionary;
        }

        /// <summary>
        /// Something happened in the FSM when we did not have a handler for the specified state and event.
        /// This is extracted into a general method since it is a case we need to handle in two separate places.
        /// </summary>
        private void _NoTransitionsForStateAndEvent(State state, Event evt)
        {
            // this is a near impossible to hit case other than testing
            // where we explicitly try to do so.
            // The console window is _not_ unattended and it's helpful to keep somewhere around for the console app in
            // case this happens in the wild.
            Log.Info($"State machine {this.GetType().ToString()} does not have a handler for event {evt} on state {state}.");
        }
    }
}
