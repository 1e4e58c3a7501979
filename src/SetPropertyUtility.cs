using System;
using UnityEngine;

public static class SetPropertyUtility
{
	/// <summary>
	/// Sets the color of the property.
	/// </summary>
	/// <returns><c>true</c>, if property color was set, <c>false</c> otherwise.</returns>
	/// <param name="currentValue">Current value.</param>
	/// <param name="newValue">New value.</param>
	public static bool SetColor(ref Color currentValue, Color newValue)
	{
		// Exact float comparison; any tiny channel difference counts as a change.
		if (currentValue.r == newValue.r && currentValue.g == newValue.g && currentValue.b == newValue.b && currentValue.a == newValue.a)
			return false;
		currentValue = newValue;
		return true;
	}

	/// <summary>
	/// Sets the value of the property.
	/// </summary>
	/// <returns><c>true</c>, if property structure was set, <c>false</c> otherwise.</returns>
	/// <param name="currentValue">Current value.</param>
	/// <param name="newValue">New value.</param>
	/// <typeparam name="T">Type of property.</typeparam>
	public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
	{
		// Uses Equals, so boxing occurs for structs that do not override it.
		if (currentValue.Equals(newValue))
			return false;
		currentValue = newValue;
		return true;
	}

	/// <summary>
	/// Sets the property value, if value has been changed.
	/// </summary>
	/// <returns><c>true</c>, if property value was set, <c>false</c> otherwise.</returns>
	/// <param name="currentValue">Current value of property.</param>
	/// <param name="newValue">New value of property.</param>
	/// <typeparam name="T">Type of property.</typeparam>
	public static bool SetClass<T>(ref T currentValue, T newValue) where T : class
	{
		// Two nulls count as equal; a null current value and a non-null new value always counts as
		// a change.
		if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
			return false;
		currentValue = newValue;
		return true;
	}
}
