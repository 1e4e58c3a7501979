/*
 * Exposes UnityEngine.Mathf helpers as float extension methods, plus an unclamped linear remap.
 */
using UnityEngine;


internal static class FloatExtensions
{
	public static float Abs(this float number)
	{
		return Mathf.Abs(number);
	}
	
	public static float Floor(this float number)
	{
		return Mathf.Floor(number);
	}
	
	public static float Ceil(this float number)
	{
		return Mathf.Ceil(number);
	}
	
	public static float Round(this float number)
	{
		return Mathf.Round(number);
	}
	
	/// <summary>
	/// Interpolates from number toward from, with to as the fraction, clamped to 0..1.
	/// </summary>
	public static float Lerp(this float number, float from, float to)
	{
		return Mathf.Lerp(number, from, to);
	}

    public static float InverseLerp(this float number, float from, float to)
    {
        return Mathf.InverseLerp(from, to, number);
    }

	/// <summary>
	/// Remaps linearly without clamping, e.g. Map(5, 0, 10, 0, 100) = 50. Equal inMin and inMax
	/// divide by zero, which gives infinity or NaN.
	/// </summary>
	public static float Map(this float number, float inMin, float inMax, float outMin, float outMax){
		return (number-inMin) * (outMax-outMin) / (inMax-inMin) + outMin;
	}

	public static float Min(this float number, float other)
	{
		return Mathf.Min(number, other);
	}
	
	public static float Max(this float number, float other)
	{
		return Mathf.Max(number, other);
	}
	
	public static float Clamp(this float number, float min, float max)
	{
		return Mathf.Clamp(number, min, max);
	}
}
