/*
 * Lets callers subscribe plain delegates of zero to four arguments to an Event, which dispatches
 * an untyped argument array to each of them. Each delegate is wrapped in an ActionInvoker whose
 * Invoke checks the argument count and types before calling it. The wrapper's equality follows the
 * wrapped delegate, so adding the same delegate twice keeps one entry and removing it through a
 * fresh wrapper works. SignalProxy subclasses connect an Event to a Strange Signal while enabled
 * and forward each signal into the Event's subscribers.
 */
using System;
using System.Collections.Generic;
using strange.extensions.signal.impl;

namespace cyteria.bellevo.framework
{
	//No args
	public class ActionInvoker : IActionInvoker, IEquatable<ActionInvoker>, ILoggable
	{
		/// <summary>
		/// Null after Shutdown, which turns Invoke into a no-op and makes this wrapper equal to any
		/// other shut-down wrapper of the same type.
		/// </summary>
		private Action _action;

		public ActionInvoker(Action action)
		{
			_action = action;
		}

		public void Shutdown()
		{
			_action = null;
		}
		/// <summary>
		/// Ignores the arguments entirely, so any dispatch runs the action.
		/// </summary>
		public void Invoke(params object[] param)
		{
			if (_action != null)
				_action();
		}

		/// <summary>
		/// Delegate equality compares target and method, so two wrappers of the same method on the
		/// same object match even when built separately; RemoveAction relies on this.
		/// </summary>
		public bool Equals(ActionInvoker other)
		{
			if (other != null && other._action == _action)
				return true;
			else
				return false;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			return Equals(obj as ActionInvoker);
		}

		/// <summary>
		/// Hashes the delegate so that equal wrappers hash alike; after Shutdown it falls back to
		/// the object's own hash.
		/// </summary>
		public override int GetHashCode()
		{
			if (_action != null)
				return _action.GetHashCode();
			return base.GetHashCode();
		}
	}

	//1 args
	public class ActionInvoker<T> : IActionInvoker, IEquatable<ActionInvoker<T>>, ILoggable
	{
		private Action<T> _action;

		public ActionInvoker(Action<T> action)
		{
			_action = action;
		}

		public void Shutdown()
		{
			_action = null;
		}	
		public void Invoke(params object[] param)
		{
			// The count must be exactly one. The is test fails on a null argument as well as on a
			// wrong type, so such dispatches are logged as invalid and the action is not run.
			if (_action != null && param.Length == 1 && param[0] is T)
			{
				T t = (T)param[0];
				_action(t);
			}
			else
			{
				if (this.IsLogEnabled())
					this.LogError("Invalid param");
			}
		}

		public bool Equals(ActionInvoker<T> other)
		{
			if (other != null && other._action == _action)
				return true;
			else
				return false;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			// as yields null for a wrapper of another arity or type argument, which the typed
			// overload treats as unequal.
			return Equals(obj as ActionInvoker<T>);
		}

		public override int GetHashCode()
		{
			if (_action != null)
				return _action.GetHashCode();
			return base.GetHashCode();
		}
	}

	//2 args
	public class ActionInvoker<T, U> : IActionInvoker, IEquatable<ActionInvoker<T, U>>, ILoggable
	{
		private Action<T, U> _action;

		public ActionInvoker(Action<T, U> action)
		{
			_action = action;
		}

		public void Shutdown()
		{
			_action = null;
		}
		public void Invoke(params object[] param)
		{
			// Same check as the one-argument form, applied to each position in order.
			if (_action != null && param.Length == 2 && param[0] is T && param[1] is U)
			{
				T t = (T)param[0];
				U u = (U)param[1];
				_action(t, u);
			}
			else
			{
				if (this.IsLogEnabled())
					this.LogError("Invalid params");
			}
		}

		public bool Equals(ActionInvoker<T, U> other)
		{
			if (other != null && other._action == _action)
				return true;
			else
				return false;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			return Equals(obj as ActionInvoker<T, U>);
		}

		public override int GetHashCode()
		{
			if (_action != null)
				return _action.GetHashCode();
			return base.GetHashCode();
		}
	}

	//3 args
	public class ActionInvoker<T, U, V> : IActionInvoker, IEquatable<ActionInvoker<T, U, V>>, ILoggable
	{
		private Action<T, U, V> _action;

		public ActionInvoker(Action<T, U, V> action)
		{
			_action = action;
		}

		public void Shutdown()
		{
			_action = null;
		}
		public void Invoke(params object[] param)
		{
			if (_action != null && param.Length == 3 && param[0] is T && param[1] is U && param[2] is V)
			{
				T t = (T)param[0];
				U u = (U)param[1];
				V v = (V)param[2];
				_action(t, u, v);
			}
			else
			{
				if (this.IsLogEnabled())
					this.LogError("Invalid params");
			}
		}

		public bool Equals(ActionInvoker<T, U, V> other)
		{
			if (other != null && other._action == _action)
				return true;
			else
				return false;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			return Equals(obj as ActionInvoker<T, U, V>);
		}

		public override int GetHashCode()
		{
			if (_action != null)
				return _action.GetHashCode();
			return base.GetHashCode();
		}
	}
	
	//4 args
	public class ActionInvoker<T, U, V, W> : IActionInvoker, IEquatable<ActionInvoker<T, U, V, W>>, ILoggable
	{
		private Action<T, U, V, W> _action;

		public ActionInvoker(Action<T, U, V, W> action)
		{
			_action = action;
		}

		public void Shutdown()
		{
			_action = null;
		}
		public void Invoke(params object[] param)
		{
			if (_action != null && param.Length == 4 && param[0] is T && param[1] is U && param[2] is V && param[3] is W)
			{
				T t = (T)param[0];
				U u = (U)param[1];
				V v = (V)param[2];
				W w = (W)param[3];
				_action(t, u, v, w);
			}
			else
			{
				if (this.IsLogEnabled())
					this.LogError("Invalid params");
			}
		}

		public bool Equals(ActionInvoker<T, U, V, W> other)
		{
			if (other != null && other._action == _action)
				return true;
			else
				return false;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			return Equals(obj as ActionInvoker<T, U, V, W>);
		}

		public override int GetHashCode()
		{
			if (_action != null)
				return _action.GetHashCode();
			return base.GetHashCode();
		}
	}

	/// <summary>
	/// Subscriber list with duplicate suppression; Enable and Disable do nothing here and are
	/// overridden by the signal proxies.
	/// </summary>
	public class Event
	{
		/// <summary>
		/// Set to null by Shutdown, after which adding, removing and dispatching all do nothing.
		/// </summary>
		protected List<IActionInvoker> _actions = new List<IActionInvoker>();

		public Event()
		{
		}

		protected void InvokeAction(params object[] list)
		{
			if (_actions != null)
			{
				// Iterates over a copy, so a handler may add or remove subscribers during
				// dispatch; such changes take effect on the next dispatch.
				foreach (IActionInvoker iai in _actions.ToArray())
				{
					iai.Invoke(list);
				}
			}
		}

		public virtual void Shutdown()
		{
			if (_actions != null)
			{
				foreach (IActionInvoker iai in _actions)
				{
					iai.Shutdown();
				}
				_actions = null;
			}
		}	

		public void AddAction(IActionInvoker action)
		{
			// Find returns null when no equal wrapper is stored, so a delegate that is already
			// present is not added twice.
			if (_actions != null && _actions.Find(x => x.Equals(action)) == null)
			{
				_actions.Add(action);
			}
		}

		public void RemoveAction(IActionInvoker action)
		{
			if (_actions != null)
			{
				// Removes every stored wrapper equal to the argument.
				_actions.RemoveAll(x => x.Equals(action));
			}
		}

		public void AddAction(Action action)
		{
			AddAction(new ActionInvoker(action));
		}

		public void AddAction<T>(Action<T> action)
		{
			AddAction(new ActionInvoker<T>(action));
		}

		public void AddAction<T, U>(Action<T, U> action)
		{
			AddAction(new ActionInvoker<T, U>(action));
		}

		public void AddAction<T, U, V>(Action<T, U, V> action)
		{
			AddAction(new ActionInvoker<T, U, V>(action));
		}

		public void AddAction<T, U, V, W>(Action<T, U, V, W> action)
		{
			AddAction(new ActionInvoker<T, U, V, W>(action));
		}

		public void RemoveAction(Action action)
		{
			// Builds a throwaway wrapper only so it can be matched by delegate equality.
			RemoveAction(new ActionInvoker(action));
		}

		public void RemoveAction<T>(Action<T> action)
		{
			RemoveAction(new ActionInvoker<T>(action));
		}

		public void RemoveAction<T, U>(Action<T, U> action)
		{
			RemoveAction(new ActionInvoker<T, U>(action));
		}

		public void RemoveAction<T, U, V>(Action<T, U, V> action)
		{
			RemoveAction(new ActionInvoker<T, U, V>(action));
		}

		public void RemoveAction<T, U, V, W>(Action<T, U, V, W> action)
		{
			RemoveAction(new ActionInvoker<T, U, V, W>(action));
		}

		public virtual void Enable()
		{
		}

		public virtual void Disable()
		{
		}
	}

	public class SignalProxy:Event
	{
		private Signal _signal;

		public SignalProxy(Signal signal)
		{
			_signal = signal;
		}

		public override void Shutdown()
		{
			// Shuts down and drops the subscribers first, then detaches from the signal while
			// _signal is still set.
			base.Shutdown();
			Disable();
			this._signal = null;
		}

		public override void Enable()
		{
			if (_signal != null)
			{
				// Enable and Disable pass the same method group, so the removal matches the
				// earlier add.
				_signal.AddListener(Invoke);
			}
		}

		public override void Disable()
		{
			if (_signal != null)
			{
				_signal.RemoveListener(Invoke);
			}
		}

		/// <summary>
		/// Forwards a parameterless signal as a dispatch with an empty argument array, which only
		/// the no-argument ActionInvoker accepts.
		/// </summary>
		public void Invoke()
		{
			InvokeAction();
		}
	}
	public class SignalProxy<T>:Event
	{
		private Signal<T> _signal;

		public SignalProxy(Signal<T> signal)
		{
			_signal = signal;
		}

		public override void Shutdown()
		{
			base.Shutdown();
			Disable();
			this._signal = null;
		}

		public override void Enable()
		{
			if (_signal != null)
			{
				_signal.AddListener(Invoke);
			}
		}

		public override void Disable()
		{
			if (_signal != null)
			{
				_signal.RemoveListener(Invoke);
			}
		}

		public void Invoke(T t)
		{
			// Wraps the value in a one-element array for the subscribers' type checks.
			InvokeAction(t);
		}
	}
	public class SignalProxy<T,U> : Event
	{
		private Signal<T,U> _signal;

		public SignalProxy(Signal<T,U> signal)
		{
			_signal = signal;
		}

		public override void Shutdown()
		{
			base.Shutdown();
			Disable();
			this._signal = null;
		}

		public override void Enable()
		{
			if (_signal != null)
			{
				_signal.AddListener(Invoke);
			}
		}

		public override void Disable()
		{
			if (_signal != null)
			{
				_signal.RemoveListener(Invoke);
			}
		}

		public void Invoke(T t, U u)
		{
			InvokeAction(t, u);
		}
	}
}
