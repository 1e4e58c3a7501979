/*
 * Replaces random choices with predictable ones. Next(maxValue) steps 0, 1, 2 and returns to 0
 * once the counter reaches maxValue, and Next(minValue, maxValue) always returns the midpoint.
 */
using System;

namespace Utils
{
    public sealed class DeterminedCycler : Random
    {
		const int NO_VALID_WORD_SHIFT = 45;	// <-- for no valid move, we have to jump shift in letter array
		private int			_current = -1;


        #region Public Methods

        public override int Next(int maxValue)
		{
            _current++;
            if (_current >= maxValue) {
                _current = 0;
            }
            return _current;
        }

        public override int Next(int minValue, int maxValue)
        {
            return (minValue + maxValue)/2;
        }

		/// <summary>
		/// Jumps the counter ahead; if that reaches maxValue, the next Next call resets it to 0.
		/// </summary>
		public void StartWithoutValidWord()
		{
			_current += NO_VALID_WORD_SHIFT;
		}
		
		#endregion
	}

}
