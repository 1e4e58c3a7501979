/*
 * Tip popup that fades in on Start, stays for IdleDuration, fades out and then destroys itself.
 * With the defaults it lives about 3.5 + 17 + 3.5 = 24 seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
	public class TipWindow : MonoBehaviour
	{
		public Text Message;
		public CanvasGroup canvasGroup;

		public float AppearDuration = 3.5f;
		public float IdleDuration = 17f;
		public float DisappearDuration = 3.5f;


		void Start()
		{
      StartCoroutine(ShowWindow());
		}
		
		IEnumerator ShowWindow()
		{
			float currentTime = 0;

			//appear
			while (currentTime < AppearDuration)
			{
				currentTime += Time.deltaTime;
				// Lerp clamps the ratio, so the last frame lands exactly on full alpha even if
				// time overshoots the duration.
				canvasGroup.alpha = Mathf.Lerp(0f, 1f, currentTime / AppearDuration);
				yield return null;
			}

			yield return new WaitForSeconds(IdleDuration);
			currentTime = 0;

			//disappear
			while (currentTime < DisappearDuration)
			{
				currentTime += Time.deltaTime;
				canvasGroup.alpha = Mathf.Lerp(1f, 0f, currentTime / DisappearDuration);
				yield return null;
			}

			Destroy(gameObject);
		}
	}
}
