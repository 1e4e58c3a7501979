using System;
using System.Collections.Generic;
using strange.extensions.signal.impl;

namespace cyteria.bellevo.framework
{
    /// <summary>
    /// A step of a StateMachine: enter runs when the machine moves into it, exit when it leaves or
    /// stops. Actions added here run on their signal only while the state is the current one.
    /// </summary>
    public class State
    {
        private readonly Action _enter;

        private readonly Action _exit;

        private readonly List<Action> _removers = new List<Action>();

        public State(Action enter, Action exit = null)
        {
            _enter = enter;
            _exit = exit;
        }

        public string Name { get; private set; }

        public bool IsActive { get; private set; }

        public State SetName(string name)
        {
            Name = name;
            return this;
        }

        public void AddAction(Signal signal, Action action)
        {
            // The listener is kept in a variable so the remover passes the same delegate instance
            // that was added.
            Action listener = () => RunIfActive(action);
            signal.AddListener(listener);
            _removers.Add(() => signal.RemoveListener(listener));
        }

        public void AddAction<T>(Signal<T> signal, Action action)
        {
            // The signal's value is ignored because the action takes none.
            Action<T> listener = t => RunIfActive(action);
            signal.AddListener(listener);
            _removers.Add(() => signal.RemoveListener(listener));
        }

        internal void Enter()
        {
            // Set before the enter action, so actions dispatched from within it already run.
            IsActive = true;

            if (_enter != null)
            {
                _enter();
            }
        }

        internal void Exit()
        {
            // Cleared before the exit action, so signals dispatched from within it no longer run
            // this state's actions.
            IsActive = false;

            if (_exit != null)
            {
                _exit();
            }
        }

        internal void RemoveActions()
        {
            foreach (Action remove in _removers)
            {
                remove();
            }

            _removers.Clear();
        }

        private void RunIfActive(Action action)
        {
            if (IsActive && action != null)
            {
                action();
            }
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }
}
