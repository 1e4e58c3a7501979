using System.Collections.Generic;

namespace cyteria.bellevo.framework
{
    /// <summary>
    /// A move from one state to another on a signal; it fires only when every condition holds.
    /// </summary>
    public class Transition
    {
        public delegate bool Condition();

        private readonly List<Condition> _conditions = new List<Condition>();

        /// <summary>
        /// StateMachine compares Signal by reference, so this must be the same signal object that
        /// was dispatched.
        /// </summary>
        public Transition(State from, State to, object signal)
        {
            From = from;
            To = to;
            Signal = signal;
        }

        public State From { get; private set; }

        public State To { get; private set; }

        public object Signal { get; private set; }

        public string Name { get; private set; }

        public Transition SetName(string name)
        {
            Name = name;
            return this;
        }

        public Transition AddCondition(Condition condition)
        {
            _conditions.Add(condition);
            return this;
        }

        public bool IsAllowed()
        {
            // Conditions run in the order they were added and stop at the first false. With no
            // conditions, the transition is always allowed.
            foreach (Condition condition in _conditions)
            {
                if (!condition())
                {
                    return false;
                }
            }

            return true;
        }
    }
}
