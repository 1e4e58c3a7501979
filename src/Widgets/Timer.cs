/*
 * Invokes OnTimer once per Frequency seconds of frame time while Enabled.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Widgets
{
	public class Timer : MonoBehaviour
	{
		public UnityEvent OnTimer;
		public float      Frequency = 0.5f;
		public bool		  Enabled   = true;

		float _time;

		public void Update()
		{
			if (Enabled)
			{
				_time += Time.deltaTime;
				// Long frames fire repeatedly; the remainder carries over.
				while (_time >= Frequency)
				{
					_time -= Frequency;
					OnTimer.Invoke();
				}
			}
		}
	}
}
