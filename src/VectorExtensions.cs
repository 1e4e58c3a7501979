/*
 * Lifts a Vector2 into a Vector3 with a given z, zero by default.
 */
using UnityEngine;

public static class VectorExtensions
{
	public static Vector3 ToVector3(this Vector2 v, float z = 0.0f)
	{
		return new Vector3(v.x, v.y, z);
	}
}
