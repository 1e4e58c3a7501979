// Part of the working replacement for the StrangeIoC library used by the game, written from the game's calls.
using System;
using System.Collections.Generic;
using strange.extensions.command.api;
using strange.extensions.injector.api;
using strange.extensions.injector.impl;

namespace strange.extensions.command.api
{
	public interface ICommand
	{
		void Execute();
	}

	public interface ICommandBinding
	{
		/// <summary>Adds a command to run, after those already added, when the key is triggered.</summary>
		ICommandBinding To<T>() where T : ICommand;
		/// <summary>The binding is removed when it is first triggered.</summary>
		ICommandBinding Once();
	}

	public interface ICommandBinder
	{
		/// <summary>Binds a key (an event), replacing any earlier binding of it.</summary>
		ICommandBinding Bind(object key);
		/// <summary>Creates, injects and executes each command bound to the key, in order.</summary>
		void ReactTo(object key);
	}
}

namespace strange.extensions.command.impl
{
	public abstract class EventCommand : ICommand
	{
		[Inject]
		public IInjectionBinder injectionBinder { get; set; }

		public virtual void Execute() { }
	}

	public class CommandBinding : ICommandBinding
	{
		internal readonly List<Type> commands = new List<Type>();
		internal bool once;

		public ICommandBinding To<T>() where T : ICommand
		{
			commands.Add(typeof(T));
			return this;
		}

		public ICommandBinding Once()
		{
			once = true;
			return this;
		}
	}

	public class CommandBinder : ICommandBinder
	{
		private readonly InjectionBinder _injectionBinder;
		private readonly Dictionary<object, CommandBinding> _bindings = new Dictionary<object, CommandBinding>();

		public CommandBinder(InjectionBinder injectionBinder) { _injectionBinder = injectionBinder; }

		public ICommandBinding Bind(object key)
		{
			var binding = new CommandBinding();
			_bindings[key] = binding;
			return binding;
		}

		public void ReactTo(object key)
		{
			CommandBinding binding;
			if (!_bindings.TryGetValue(key, out binding)) return;
			if (binding.once) _bindings.Remove(key); // removed first, so a trigger from inside a command cannot run it again
			foreach (Type type in binding.commands.ToArray())
				((ICommand)_injectionBinder.Create(type)).Execute();
		}
	}
}
