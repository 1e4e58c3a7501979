// Part of the working replacement for the StrangeIoC library used by the game, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using strange.extensions.injector;
using strange.extensions.injector.api;

namespace strange.extensions.injector
{
	/// <summary>Thrown for a missing binding, a null value to inject, a type that cannot be built or a cycle.</summary>
	public class InjectionException : Exception
	{
		public InjectionException(string message) : base(message) { }
	}
}

namespace strange.extensions.injector.api
{
	public interface IInjectionBinding
	{
		/// <summary>Instances are made from <typeparamref name="T"/> (by default the bound type itself).</summary>
		IInjectionBinding To<T>();
		/// <summary>One instance, made on first request and kept.</summary>
		IInjectionBinding ToSingleton();
		/// <summary>This object is handed out as it is (injected once, on first request).</summary>
		IInjectionBinding ToValue(object value);
		/// <summary>Moves the binding to this name; it is then found only by that name.</summary>
		IInjectionBinding ToName(object name);
	}

	public interface IInjector
	{
		/// <summary>Sets the [Inject] properties of an existing object, then calls its [PseudoConstruct] and [PostConstruct] methods.</summary>
		object Inject(object target);
		/// <summary>As Inject(target): an existing object has no constructor left to run, so the flag changes nothing.</summary>
		object Inject(object target, bool attemptConstructorInjection);
	}

	public interface IInjectionBinder
	{
		IInjector injector { get; }
		/// <summary>Binds T (unnamed), replacing any earlier unnamed binding of T.</summary>
		IInjectionBinding Bind<T>();
		/// <summary>Null when there is none.</summary>
		IInjectionBinding GetBinding<T>();
		IInjectionBinding GetBinding<T>(object name);
		/// <summary>Throws InjectionException when there is no binding.</summary>
		T GetInstance<T>();
		T GetInstance<T>(object name);
		object GetInstance(Type key);
		object GetInstance(Type key, object name);
	}

	public interface ICrossContextInjectionBinder : IInjectionBinder { }
}

namespace strange.extensions.injector.impl
{
	public class InjectionBinding : IInjectionBinding
	{
		private readonly InjectionBinder _binder;
		internal readonly Type key;
		internal object name;
		internal Type concrete;
		internal bool singleton;
		internal bool hasValue;
		internal object value;      // the ToValue object, or the singleton once made
		internal bool valueInjected;
		internal bool building;

		internal InjectionBinding(InjectionBinder binder, Type key)
		{
			_binder = binder;
			this.key = key;
			concrete = key;
		}

		public IInjectionBinding To<T>()
		{
			if (!key.IsAssignableFrom(typeof(T)))
				throw new InjectionException("Strange: cannot bind " + key.FullName + " to " + typeof(T).FullName + ", which is not a " + key.Name + ".");
			concrete = typeof(T);
			return this;
		}

		public IInjectionBinding ToSingleton()
		{
			singleton = true;
			return this;
		}

		public IInjectionBinding ToValue(object value)
		{
			if (value != null && !key.IsInstanceOfType(value))
				throw new InjectionException("Strange: cannot bind " + key.FullName + " to a value of type " + value.GetType().FullName + ".");
			hasValue = true;
			this.value = value;
			valueInjected = false;
			return this;
		}

		public IInjectionBinding ToName(object name)
		{
			_binder.Rename(this, name);
			return this;
		}

		internal string Describe()
		{
			return key.FullName + (name != null ? " named " + name : "");
		}
	}

	public class InjectionBinder : ICrossContextInjectionBinder
	{
		private readonly Dictionary<(Type, object), InjectionBinding> _bindings = new Dictionary<(Type, object), InjectionBinding>();
		private readonly Injector _injector;

		public InjectionBinder() { _injector = new Injector(this); }

		public IInjector injector { get { return _injector; } }

		public IInjectionBinding Bind<T>()
		{
			var binding = new InjectionBinding(this, typeof(T));
			_bindings[(typeof(T), null)] = binding;
			return binding;
		}

		internal void Rename(InjectionBinding binding, object name)
		{
			InjectionBinding current;
			if (_bindings.TryGetValue((binding.key, binding.name), out current) && current == binding)
				_bindings.Remove((binding.key, binding.name));
			binding.name = name;
			_bindings[(binding.key, name)] = binding;
		}

		internal InjectionBinding Find(Type key, object name)
		{
			InjectionBinding binding;
			return _bindings.TryGetValue((key, name), out binding) ? binding : null;
		}

		public IInjectionBinding GetBinding<T>() { return Find(typeof(T), null); }

		public IInjectionBinding GetBinding<T>(object name) { return Find(typeof(T), name); }

		public T GetInstance<T>() { return GetInstance<T>(null); }

		public T GetInstance<T>(object name)
		{
			object instance = GetInstance(typeof(T), name);
			return instance == null ? default(T) : (T)instance;
		}

		public object GetInstance(Type key) { return GetInstance(key, null); }

		public object GetInstance(Type key, object name)
		{
			InjectionBinding binding = Find(key, name);
			if (binding == null)
				throw new InjectionException("Strange: no binding for " + key.FullName + (name != null ? " named " + name : "") + ".");
			return Resolve(binding);
		}

		/// <summary>The binding's object: its value, its singleton, or a new instance.</summary>
		internal object Resolve(InjectionBinding binding)
		{
			if (binding.hasValue)
			{
				if (!binding.valueInjected && binding.value != null)
				{
					binding.valueInjected = true; // set first, so a cycle back to this value does not inject it again
					_injector.Inject(binding.value);
				}
				return binding.value;
			}
			if (binding.singleton && binding.value != null)
				return binding.value;
			if (binding.building)
				throw new InjectionException("Strange: circular dependency while building " + binding.Describe() + ".");

			binding.building = true;
			try
			{
				object instance = _injector.Construct(binding.concrete);
				if (binding.singleton)
				{
					// Kept before its properties are set, so properties may point back at it.
					binding.value = instance;
					binding.building = false;
				}
				try
				{
					_injector.Inject(instance);
				}
				catch
				{
					if (binding.singleton) binding.value = null;
					throw;
				}
				return instance;
			}
			finally
			{
				binding.building = false;
			}
		}

		/// <summary>A new, injected instance of a type that need not be bound (used for commands).</summary>
		internal object Create(Type type)
		{
			return _injector.Inject(_injector.Construct(type));
		}
	}

	public class Injector : IInjector
	{
		private sealed class Plan
		{
			public (PropertyInfo property, object name)[] properties;
			public MethodInfo[] pseudoConstructs;
			public MethodInfo[] postConstructs;
		}

		private readonly InjectionBinder _binder;
		private readonly Dictionary<Type, Plan> _plans = new Dictionary<Type, Plan>();

		internal Injector(InjectionBinder binder) { _binder = binder; }

		public object Inject(object target) { return Inject(target, true); }

		public object Inject(object target, bool attemptConstructorInjection)
		{
			if (target == null)
				throw new InjectionException("Strange: cannot inject into null.");
			Type type = target.GetType();
			Plan plan = PlanFor(type);
			foreach (var (property, name) in plan.properties)
			{
				object value = ResolveFor(property.PropertyType, name, "property " + property.Name + " of " + type.FullName);
				property.SetValue(target, value, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
			foreach (MethodInfo method in plan.pseudoConstructs)
			{
				object[] args = method.GetParameters()
					.Select(p => ResolveFor(p.ParameterType, null, "parameter " + p.Name + " of " + type.FullName + "." + method.Name))
					.ToArray();
				method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			foreach (MethodInfo method in plan.postConstructs)
				method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
			return target;
		}

		/// <summary>
		/// Runs the parameterless constructor, or else the one with the most parameters, each resolved
		/// from the unnamed binding of its type.
		/// </summary>
		internal object Construct(Type type)
		{
			if (type.IsAbstract || type.IsInterface)
				throw new InjectionException("Strange: cannot create " + type.FullName + ", it is abstract; bind it with To<…>() or ToValue(…).");
			ConstructorInfo[] ctors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance);
			if (ctors.Length == 0)
				return Activator.CreateInstance(type); // a struct
			ConstructorInfo ctor = ctors.FirstOrDefault(c => c.GetParameters().Length == 0)
				?? ctors.OrderByDescending(c => c.GetParameters().Length).First();
			object[] args = ctor.GetParameters()
				.Select(p => ResolveFor(p.ParameterType, null, "parameter " + p.Name + " of the constructor of " + type.FullName))
				.ToArray();
			return ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		private object ResolveFor(Type type, object name, string target)
		{
			string what = type.FullName + (name != null ? " named " + name : "");
			InjectionBinding binding = _binder.Find(type, name);
			if (binding == null)
				throw new InjectionException("Strange: no binding for " + what + ", needed by " + target + ".");
			object value = _binder.Resolve(binding);
			if (value == null)
				throw new InjectionException("Strange: the binding for " + what + " gives null, needed by " + target + ".");
			return value;
		}

		private Plan PlanFor(Type type)
		{
			lock (_plans)
			{
				Plan plan;
				if (_plans.TryGetValue(type, out plan)) return plan;
				const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
				MethodInfo[] methods = type.GetMethods(flags);
				plan = new Plan
				{
					properties = type.GetProperties(flags)
						.Select(p => (p, p.GetCustomAttribute<InjectAttribute>(true)))
						.Where(x => x.Item2 != null)
						.Select(x => (x.p, x.Item2.name))
						.ToArray(),
					pseudoConstructs = methods.Where(m => m.IsDefined(typeof(PseudoConstructAttribute), true)).ToArray(),
					postConstructs = methods.Where(m => m.IsDefined(typeof(PostConstructAttribute), true)).ToArray(),
				};
				_plans[type] = plan;
				return plan;
			}
		}
	}
}
