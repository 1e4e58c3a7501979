using System;
using UnityEngine;

namespace Widgets
{
    /// <summary>
    /// Relays the star animation's events to whoever set the callbacks; a null callback is skipped.
    /// </summary>
    public class BingoStarHandler : MonoBehaviour
    {
		// callback used to lift the turn locking after all the related stars have finished playing the animation
        public Action OnBingoStarAnimFinished;

		// callback used to allow the next star animation to start popping out when the star from the previous animation is almost offscreen
		public Action OnBingoStarAnimPopsOut;

		// called at the end of the star animation
		public void OnStarAnimationFinished()
		{
			if (OnBingoStarAnimFinished != null)
			{
				OnBingoStarAnimFinished();
			}
		}

		// called at the end of the star animation when the star is almost offscreen
		public void OnStarAnimationPoppedOut()
		{
			if (OnBingoStarAnimPopsOut != null)
			{
				OnBingoStarAnimPopsOut();
			}
		}
    }
}
