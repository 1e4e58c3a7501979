/*
 * Returns every component on the same GameObject as the given component, in a new list.
 */
using UnityEngine;

using System.Collections.Generic;


public static class ComponentExtensions
{
	public static List<Component> GetComponentList(this Component component)
	{
		List<Component> componentList = new List<Component>();
		component.GetComponents<Component>(componentList);
		return componentList;
	}
}
