// Part of the working replacement for the StrangeIoC library used by the game, written from the game's calls.
using System;
using System.Collections.Generic;
using strange.extensions.signal.api;

namespace strange.extensions.signal.api
{
	/// <summary>Common marker of every signal type.</summary>
	public interface ISignal { }
}

namespace strange.extensions.signal.impl
{
	/// <summary>
	/// Listeners in the order added; a listener already present is not added again. Dispatch works on a
	/// copy, so listeners added or removed while dispatching take effect from the next dispatch.
	/// </summary>
	internal sealed class ListenerList<TDelegate> where TDelegate : Delegate
	{
		private readonly List<TDelegate> _list = new List<TDelegate>();

		public void Add(TDelegate listener)
		{
			if (listener == null) return;
			lock (_list)
			{
				if (!_list.Contains(listener)) _list.Add(listener);
			}
		}

		public void Remove(TDelegate listener)
		{
			if (listener == null) return;
			lock (_list) _list.Remove(listener);
		}

		public TDelegate[] Snapshot()
		{
			lock (_list) return _list.ToArray();
		}
	}

	public class Signal : ISignal
	{
		private readonly ListenerList<Action> _listeners = new ListenerList<Action>();
		public void AddListener(Action callback) { _listeners.Add(callback); }
		public void RemoveListener(Action callback) { _listeners.Remove(callback); }
		public void Dispatch() { foreach (Action l in _listeners.Snapshot()) l(); }
	}

	public class Signal<T> : ISignal
	{
		private readonly ListenerList<Action<T>> _listeners = new ListenerList<Action<T>>();
		public void AddListener(Action<T> callback) { _listeners.Add(callback); }
		public void RemoveListener(Action<T> callback) { _listeners.Remove(callback); }
		public void Dispatch(T t) { foreach (Action<T> l in _listeners.Snapshot()) l(t); }
	}

	public class Signal<T, U> : ISignal
	{
		private readonly ListenerList<Action<T, U>> _listeners = new ListenerList<Action<T, U>>();
		public void AddListener(Action<T, U> callback) { _listeners.Add(callback); }
		public void RemoveListener(Action<T, U> callback) { _listeners.Remove(callback); }
		public void Dispatch(T t, U u) { foreach (Action<T, U> l in _listeners.Snapshot()) l(t, u); }
	}

	public class Signal<T, U, V> : ISignal
	{
		private readonly ListenerList<Action<T, U, V>> _listeners = new ListenerList<Action<T, U, V>>();
		public void AddListener(Action<T, U, V> callback) { _listeners.Add(callback); }
		public void RemoveListener(Action<T, U, V> callback) { _listeners.Remove(callback); }
		public void Dispatch(T t, U u, V v) { foreach (Action<T, U, V> l in _listeners.Snapshot()) l(t, u, v); }
	}

	public class Signal<T, U, V, W> : ISignal
	{
		private readonly ListenerList<Action<T, U, V, W>> _listeners = new ListenerList<Action<T, U, V, W>>();
		public void AddListener(Action<T, U, V, W> callback) { _listeners.Add(callback); }
		public void RemoveListener(Action<T, U, V, W> callback) { _listeners.Remove(callback); }
		public void Dispatch(T t, U u, V v, W w) { foreach (Action<T, U, V, W> l in _listeners.Snapshot()) l(t, u, v, w); }
	}
}
