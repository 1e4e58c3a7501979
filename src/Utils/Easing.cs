using System;

namespace Utils
{
	/// <summary>
	/// Standard easing curves: each maps a progress t in 0..1 to an eased progress, 0 at 0 and 1
	/// at 1.
	/// </summary>
	public static class Easing
	{
		/// <summary>
		/// Inputs are not clamped, so a t outside 0..1 gives a value outside 0..1.
		/// </summary>
		public static float EaseInQuad(float t) { return t * t; }
		public static float EaseOutQuad(float t) { return t * (2f - t); }
		/// <summary>
		/// Both halves give 0.5 at t = 0.5 (2 * 0.25 and -1 + 3 * 0.5), so the curve has no jump.
		/// </summary>
		public static float EaseInOutQuad(float t) { return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t; }

		public static float EaseInCubic(float t) { return t * t * t; }
		public static float EaseOutCubic(float t) { t -= 1f; return t * t * t + 1f; }
		public static float EaseInOutCubic(float t) { return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f; }

		public static float EaseInQuart(float t) { return t * t * t * t; }
		public static float EaseOutQuart(float t) { t -= 1f; return 1f - t * t * t * t; }
		public static float EaseInOutQuart(float t) { if (t < 0.5f) return 8f * t * t * t * t; t -= 1f; return 1f - 8f * t * t * t * t; }

		public static float EaseInQuint(float t) { return t * t * t * t * t; }
		public static float EaseOutQuint(float t) { t -= 1f; return 1f + t * t * t * t * t; }
		public static float EaseInOutQuint(float t) { if (t < 0.5f) return 16f * t * t * t * t * t; t -= 1f; return 1f + 16f * t * t * t * t * t; }

		public static float EaseInSine(float t) { return 1f - (float)Math.Cos(t * Math.PI / 2.0); }
		public static float EaseOutSine(float t) { return (float)Math.Sin(t * Math.PI / 2.0); }
		public static float EaseInOutSine(float t) { return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f); }

		/// <summary>
		/// Without the guard, t = 0 would give 2^-10, about 0.001, instead of 0.
		/// </summary>
		public static float EaseInExpo(float t) { return t <= 0f ? 0f : (float)Math.Pow(2.0, 10.0 * (t - 1.0)); }
		/// <summary>
		/// Without the guard, t = 1 would give 1 - 2^-10, about 0.999, instead of 1.
		/// </summary>
		public static float EaseOutExpo(float t) { return t >= 1f ? 1f : 1f - (float)Math.Pow(2.0, -10.0 * t); }
		public static float EaseInOutExpo(float t)
		{
			// The ends are pinned because the formula gives 0.5 * 2^-10 at 0 and 1 - 0.5 * 2^-10
			// at 1.
			if (t <= 0f) return 0f;
			if (t >= 1f) return 1f;
			return t < 0.5f ? 0.5f * (float)Math.Pow(2.0, 20.0 * t - 10.0) : 1f - 0.5f * (float)Math.Pow(2.0, -20.0 * t + 10.0);
		}

		/// <summary>
		/// Sqrt of a negative gives NaN, so a t outside -1..1 yields NaN.
		/// </summary>
		public static float EaseInCirc(float t) { return 1f - (float)Math.Sqrt(1.0 - t * t); }
		public static float EaseOutCirc(float t) { t -= 1f; return (float)Math.Sqrt(1.0 - t * t); }
		public static float EaseInOutCirc(float t)
		{
			if (t < 0.5f) return 0.5f * (1f - (float)Math.Sqrt(1.0 - 4.0 * t * t));
			// This maps the second half onto -1..0; t = 0.75 gives -0.5 and a result of 0.5 *
			// (0.866 + 1) = 0.933.
			t = 2f * t - 2f;
			return 0.5f * ((float)Math.Sqrt(1.0 - t * t) + 1f);
		}
	}
}
