using strange.extensions.signal.impl;
using Utils;


/// <summary>
/// Post queues the signal on SignalDispatcher for a later update; Send dispatches at once. Every
/// Post variant silently drops the signal when no dispatcher instance exists.
/// </summary>
public static class SignalExtensions
{
	#region Dispatch_as_team

	/// <summary>
	/// Unlike to regular Dispatch method that dispatches the signal instantly, Post 
	/// adds the (Signal + Arguments) Task to the SignalDispatcher Queue for next update cycle
	/// </summary>
	public static void Post(this Signal signal)
	{
		// With no dispatcher the call does nothing, so listeners never hear this signal.
		if (SignalDispatcher.Instance != null)
			SignalDispatcher.Instance.AddSignalToQueue(signal);
	}

	/// <summary>
	/// Unlike to regular Dispatch method that dispatches the signal instantly, Post
	/// adds the (Signal +Arguments) Task to the SignalDispatcher Queue for next update cycle
	/// </summary>
	/// <param name="t">First parameter</param>
	public static void Post<T>(this Signal<T> signal, T t)
	{
		if (SignalDispatcher.Instance != null)
			SignalDispatcher.Instance.AddSignalToQueue(signal, t);
	}

	public static void Post<T, U>(this Signal<T, U> signal, T t, U u)
	{
		if (SignalDispatcher.Instance != null)
			SignalDispatcher.Instance.AddSignalToQueue(signal, t, u);
	}

	public static void Post<T, U, V>(this Signal<T, U, V> signal, T t, U u, V v)
	{
		if (SignalDispatcher.Instance != null)
			SignalDispatcher.Instance.AddSignalToQueue(signal, t, u, v);
	}

	public static void Post<T, U, V, W>(this Signal<T, U, V, W> signal, T t, U u, V v, W w)
	{
		if (SignalDispatcher.Instance != null)
			SignalDispatcher.Instance.AddSignalToQueue(signal, t, u, v, w);
	}

	#endregion



	#region Dispatch_unique_Post_as_team

	/// <summary>
	/// PostOnce goes through AddSignalToQueueOnce, so callers rely on the dispatcher to keep
	/// repeated posts from piling up in the queue.
	/// </summary>
	public static void PostOnce(this Signal signal)
	{
		if (SignalDispatcher.Instance != null)
			SignalDispatcher.Instance.AddSignalToQueueOnce(signal);
	}

	public static void PostOnce<T>(this Signal<T> signal, T t)
	{
		if (SignalDispatcher.Instance != null)
			SignalDispatcher.Instance.AddSignalToQueueOnce(signal, t);
	}

	public static void PostOnce<T, U>(this Signal<T, U> signal, T t, U u)
	{
		if (SignalDispatcher.Instance != null)
			SignalDispatcher.Instance.AddSignalToQueueOnce(signal, t, u);
	}

	public static void PostOnce<T, U, V>(this Signal<T, U, V> signal, T t, U u, V v)
	{
		if (SignalDispatcher.Instance != null)
			SignalDispatcher.Instance.AddSignalToQueueOnce(signal, t, u, v);
	}

	public static void PostOnce<T, U, V, W>(this Signal<T, U, V, W> signal, T t, U u, V v, W w)
	{
		if (SignalDispatcher.Instance != null)
			SignalDispatcher.Instance.AddSignalToQueueOnce(signal, t, u, v, w);
	}

	#endregion

	#region Dispatch_aliases
	/// <summary>
	/// Send is a plain alias for Dispatch; listeners run synchronously inside this call.
	/// </summary>
	public static void Send(this Signal signal)
	{
		signal.Dispatch();
	}

	public static void Send<T>(this Signal<T> signal, T t)
	{
		signal.Dispatch(t);
	}

	public static void Send<T, U>(this Signal<T, U> signal, T t, U u)
	{
		signal.Dispatch(t, u);
	}

	public static void Send<T, U, V>(this Signal<T, U, V> signal, T t, U u, V v)
	{
		signal.Dispatch(t, u, v);
	}

	public static void Send<T, U, V, W>(this Signal<T, U, V, W> signal, T t, U u, V v, W w)
	{
		signal.Dispatch(t, u, v, w);
	}
	#endregion
}
