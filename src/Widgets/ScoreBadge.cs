/*
 * Maps each score badge style to a fixed display colour.
 */
using UnityEngine;

namespace Widgets
{
	public static class ScoreBadge
	{
		public enum Style
		{
			Opponent,
			Player,
			Teacher,
		}
		public static class Color
		{
			public static UnityEngine.Color Opponent = new UnityEngine.Color(1, 0, 0);

			public static UnityEngine.Color Player = new UnityEngine.Color(0, 0, 1);

			public static UnityEngine.Color Teacher = new UnityEngine.Color(0, 0.535f, 0.09f);
		}
		public static UnityEngine.Color StyleToColor (Style style)
		{
			switch (style)
			{
				case Style.Player:
					{
						return Color.Player;
					}
				case Style.Opponent:
					{
						return Color.Opponent;
					}
				case Style.Teacher:
					{
						return Color.Teacher;
					}
				// Any value outside the three named styles gets white.
				default:
					{
						return UnityEngine.Color.white;
					}
			}
		}
	}

}
