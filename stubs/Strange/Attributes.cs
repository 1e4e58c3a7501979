// Part of the working replacement for the StrangeIoC library used by the game, written from the game's calls.
using System;

/// <summary>Marks a public property to be set by the injector; with a name, the named binding is used.</summary>
[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public class InjectAttribute : Attribute
{
	public InjectAttribute() { }

	public InjectAttribute(object name) { this.name = name; }

	public object name { get; private set; }
}

/// <summary>Marks a method the injector calls after it has set the [Inject] properties.</summary>
[AttributeUsage(AttributeTargets.Method, Inherited = true)]
public class PostConstructAttribute : Attribute { }

/// <summary>Marks a method the injector calls with each parameter resolved from the unnamed binding of its type.</summary>
[AttributeUsage(AttributeTargets.Method, Inherited = true)]
public class PseudoConstructAttribute : Attribute { }
