using System;
using System.Collections.Generic;
using strange.extensions.signal.impl;

namespace cyteria.bellevo.framework
{
    /// <summary>
    /// Moves between states on signals. One dispatch of a signal moves at most one step: the
    /// transitions out of the current state are tried in the order they were added and the first
    /// whose conditions hold wins, except that one leading back to the previous state is preferred.
    /// </summary>
    public class StateMachine : ILoggable
    {
        private readonly List<State> _states = new List<State>();

        private readonly List<Transition> _transitions = new List<Transition>();

        private readonly Dictionary<object, Action> _signalRemovers = new Dictionary<object, Action>();

        private string _name;

        public bool IsRunning { get; private set; }

        public State CurrentState { get; private set; }

        public State PreviousState { get; private set; }

        public State InitilalState { get; set; }

        public void SetName(string name)
        {
            _name = name;
        }

        public virtual void Init()
        {
        }

        public virtual void Start()
        {
            IsRunning = true;
            PreviousState = null;
            // A null initial state leaves the machine running with no state, so every signal is
            // ignored.
            CurrentState = InitilalState;

            if (CurrentState != null)
            {
                CurrentState.Enter();
            }
        }

        /// <summary>
        /// The current state's exit runs, so it can release what its enter took.
        /// </summary>
        public virtual void Stop()
        {
            if (!IsRunning)
            {
                return;
            }

            IsRunning = false;
            State current = CurrentState;
            // Cleared before Exit, so a signal dispatched from within the exit finds no current
            // state and moves nothing.
            CurrentState = null;

            if (current != null)
            {
                current.Exit();
            }
        }

        /// <summary>
        /// Stops the machine and detaches it and its states from every signal.
        /// </summary>
        public virtual void Shutdown()
        {
            // Calling Shutdown twice is harmless because Stop returns early and the removers are
            // already cleared.
            Stop();

            foreach (Action remove in _signalRemovers.Values)
            {
                remove();
            }

            _signalRemovers.Clear();

            foreach (State state in _states)
            {
                state.RemoveActions();
            }
        }

        public State AddState(Action enter = null, Action exit = null)
        {
            State state = new State(enter, exit);
            Register(state);
            return state;
        }

        public Transition AddTransition(State from, State to, Signal signal)
        {
            // Keyed by signal, so each signal gets one listener however many transitions use it.
            if (!_signalRemovers.ContainsKey(signal))
            {
                Action listener = () => OnSignal(signal);
                signal.AddListener(listener);
                _signalRemovers[signal] = () => signal.RemoveListener(listener);
            }

            return AddTransition(from, to, (object) signal);
        }

        public Transition AddTransition<T>(State from, State to, Signal<T> signal)
        {
            if (!_signalRemovers.ContainsKey(signal))
            {
                // The signal's value is ignored; only which signal fired matters.
                Action<T> listener = t => OnSignal(signal);
                signal.AddListener(listener);
                _signalRemovers[signal] = () => signal.RemoveListener(listener);
            }

            return AddTransition(from, to, (object) signal);
        }

        private Transition AddTransition(State from, State to, object signal)
        {
            // Registering lets Shutdown reach the states' actions even for states not made with
            // AddState.
            Register(from);
            Register(to);
            Transition transition = new Transition(from, to, signal);
            _transitions.Add(transition);
            return transition;
        }

        private void Register(State state)
        {
            if (state != null && !_states.Contains(state))
            {
                _states.Add(state);
            }
        }

        private void OnSignal(object signal)
        {
            if (!IsRunning || CurrentState == null)
            {
                return;
            }

            Transition chosen = null;

            // Iterating over a copy means a condition that adds transitions doesn't break the
            // loop.
            foreach (Transition transition in _transitions.ToArray())
            {
                if (transition.Signal != signal || transition.From != CurrentState || !transition.IsAllowed())
                {
                    continue;
                }

                // The first allowed match is kept unless a later one leads back to PreviousState.
                if (chosen == null)
                {
                    chosen = transition;
                }

                if (transition.To == PreviousState)
                {
                    chosen = transition;
                    break;
                }
            }

            if (chosen == null)
            {
                return;
            }

            if (this.IsLogEnabled())
            {
                this.Log(string.Format("{0}: {1} -> {2}", _name ?? GetType().Name, chosen.From, chosen.To));
            }

            // Exit runs while CurrentState is still the old state. Enter runs after CurrentState
            // is set, so the entered state is already current.
            State from = CurrentState;
            from.Exit();
            PreviousState = from;
            CurrentState = chosen.To;
            chosen.To.Enter();
        }
    }
}
