/*
 * Lists word orientations, board square kinds and board display modes.
 */
using UnityEngine;

namespace Elements
{
    public enum Orientation
	{
        undetermined,
        horizontal,
        vertical,
    };
		
	public enum SquareType
	{
        squareNormal,
        squareDoubleLetter,
        squareTripleLetter,
        squareDoubleWord,
        squareTripleWord,
        squareCenter,
        squareCount
    };
	
	public enum BoardRepresentation
	{
		Normal = 0,
		/// <summary>
		/// Standard and Regular are other names for Normal.
		/// </summary>
		Standard = Normal,
		Regular = Normal,
		Inverted = 1,
		/// <summary>
		/// Count is 2, because Standard and Regular are other names for Normal.
		/// </summary>
		Count = Inverted+1
	}
}
