// Part of the working replacement for the StrangeIoC library used by the game, written from the game's calls.
using System;
using System.Collections.Generic;
using strange.extensions.command.api;
using strange.extensions.command.impl;
using strange.extensions.context.api;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.dispatcher.eventdispatcher.impl;
using strange.extensions.injector.api;
using strange.extensions.injector.impl;
using UnityEngine;

namespace strange.extensions.context.api
{
	public interface IContext
	{
		object GetContextView();
	}

	/// <summary>Names of bindings the context makes itself.</summary>
	public enum ContextKeys
	{
		/// <summary>The GameObject of the context view.</summary>
		CONTEXT_VIEW,
	}

	public enum ContextEvent
	{
		/// <summary>Dispatched once the bindings are made; the command binder reacts to it.</summary>
		START,
	}

	public enum ContextStartupFlags
	{
		/// <summary>The constructor maps the bindings and launches (the only mode the game uses).</summary>
		AUTOMATIC = 0,
	}
}

namespace strange.extensions.dispatcher.eventdispatcher.api
{
	public interface IEventDispatcher
	{
		void AddListener(object evt, Action callback);
		void RemoveListener(object evt, Action callback);
		void Dispatch(object evt);
	}
}

namespace strange.extensions.dispatcher.eventdispatcher.impl
{
	/// <summary>Synchronous; listeners of an event run in the order added, each once.</summary>
	public class EventDispatcher : IEventDispatcher
	{
		private readonly Dictionary<object, List<Action>> _listeners = new Dictionary<object, List<Action>>();

		public void AddListener(object evt, Action callback)
		{
			List<Action> list;
			if (!_listeners.TryGetValue(evt, out list)) _listeners[evt] = list = new List<Action>();
			if (!list.Contains(callback)) list.Add(callback);
		}

		public void RemoveListener(object evt, Action callback)
		{
			List<Action> list;
			if (_listeners.TryGetValue(evt, out list)) list.Remove(callback);
		}

		public void Dispatch(object evt)
		{
			List<Action> list;
			if (_listeners.TryGetValue(evt, out list))
				foreach (Action callback in list.ToArray()) callback();
		}
	}
}

namespace strange.extensions.context.impl
{
	/// <summary>The scene object that owns the context (the game's StartupContextView creates it in Awake).</summary>
	public class ContextView : MonoBehaviour
	{
		public IContext context { get; set; }
	}

	/// <summary>
	/// The constructor does all the work: core bindings, mapBindings(), postBindings(), then START is
	/// dispatched, which runs the commands bound to it.
	/// </summary>
	public class MVCSContext : IContext
	{
		private readonly GameObject _contextView;

		public ICrossContextInjectionBinder injectionBinder { get; private set; }
		public ICommandBinder commandBinder { get; private set; }

		public MVCSContext(MonoBehaviour view) : this(view, ContextStartupFlags.AUTOMATIC) { }

		public MVCSContext(MonoBehaviour view, ContextStartupFlags flags)
		{
			if (view == null) throw new ArgumentNullException("view");
			_contextView = view.gameObject;

			var binder = new InjectionBinder();
			var commands = new CommandBinder(binder);
			var dispatcher = new EventDispatcher();
			injectionBinder = binder;
			commandBinder = commands;

			binder.Bind<GameObject>().ToValue(_contextView).ToName(ContextKeys.CONTEXT_VIEW);
			binder.Bind<IInjectionBinder>().ToValue(binder);
			binder.Bind<ICrossContextInjectionBinder>().ToValue(binder);
			binder.Bind<ICommandBinder>().ToValue(commands);
			binder.Bind<IEventDispatcher>().ToValue(dispatcher);
			dispatcher.AddListener(ContextEvent.START, () => commands.ReactTo(ContextEvent.START));

			mapBindings();
			postBindings();
			dispatcher.Dispatch(ContextEvent.START);
		}

		public object GetContextView() { return _contextView; }

		protected virtual void mapBindings() { }

		protected virtual void postBindings() { }
	}
}
