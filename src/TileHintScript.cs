/*
 * Shows a coloured hint over a tile cell that fades in, holds, fades out and then destroys its own
 * GameObject. CreateTileHint gets an object for the prefab path from GameObjectsManager, or loads
 * the prefab from Resources and has GameObjectsManager create one. It then parents the object,
 * positions it and sets IsWrong. StartAnimation picks the colour and runs the coroutine, and
 * SkipAnimation makes every remaining phase end at once.
 */
using System.Collections;
using static cyteria.bellevo.framework.ViewManager;
using UnityEngine;
using UnityEngine.UI;

public class TileHintScript : MonoBehaviour
{
	public Image Image;
	public float AppearDuration;
	public float IdleDuration;
	public float DisappearDuration;

	public Color WrongColor;
	public Color CorrectColor;

	/// <summary>
	/// Read only by StartAnimation to choose between WrongColor and CorrectColor; CreateTileHint
	/// sets it to the inverse of isCorrect.
	/// </summary>
	public bool IsWrong;

	private bool _isAnimationGoing;
	public bool IsAnimationGoing
	{
		get
		{
			return _isAnimationGoing;
		}
	}

	private bool _skipAnimation;
	
	private const string hintPrefabName = "Prefabs/UI/Common/Widgets/TileHint";

	public static TileHintScript CreateTileHint(GameObject parent, Vector2 position, bool isCorrect)
	{
	    GameObject hintObject = GameObjectsManager.GetGameObject(hintPrefabName);
	    if(hintObject == null)
	    {
	        GameObject hintPrefab = Resources.Load<GameObject>(hintPrefabName);
	        if(hintPrefab == null)
	        {
	            // Callers get null when the prefab cannot be loaded from Resources.
	            return null;
	        }
            hintObject = GameObjectsManager.CreateGameObject(hintPrefabName, hintPrefab, false);
	    }
	    
	    hintObject.name = "TileHint";
	    RectTransform rectTransform = hintObject.GetComponent<RectTransform>();
	    // SetParent with worldPositionStays false keeps local values, so the localPosition set
	    // next is in the parent's space.
	    rectTransform.SetParent(parent.transform, false);
	    rectTransform.localPosition = position;
	    TileHintScript tileHint = hintObject.GetComponent<TileHintScript>();
	    tileHint.IsWrong = !isCorrect;
	    return tileHint;
	}

	public void SkipAnimation()
	{
		_skipAnimation = true;
	}

	public void StartAnimation()
	{
		Image.color = IsWrong ? WrongColor : CorrectColor;

		_isAnimationGoing = true;
		// Clearing the flag here means a SkipAnimation call made before StartAnimation does not
		// cut the new run short.
		_skipAnimation = false;
		StartCoroutine(AnimationCoroutine());
	}

	private IEnumerator AnimationCoroutine()
	{
		float currentTime = 0f;

		// Lerp clamps its t, so overshoot stays at full alpha: with AppearDuration 0.5 and 0.2 s
		// frames, alpha goes 0.4, 0.8, 1. A zero duration skips the loop.
		while (currentTime < AppearDuration && !_skipAnimation)
		{
			currentTime += Time.deltaTime;
			float alpha = Mathf.Lerp(0f, 1f, currentTime / AppearDuration);
			Color tempColor = Image.color;
			tempColor.a = alpha;
			Image.color = tempColor;

			yield return null;
		}

		currentTime = 0f;

		while (currentTime < IdleDuration && !_skipAnimation)
		{
			currentTime += Time.deltaTime;
			yield return null;
		}
		
		currentTime = 0f;

		while (currentTime < DisappearDuration && !_skipAnimation)
		{
			currentTime += Time.deltaTime;
			float alpha = Mathf.Lerp(1f, 0f, currentTime / DisappearDuration);
			Color tempColor = Image.color;
			tempColor.a = alpha;
			Image.color = tempColor;

			yield return null;
		}

		if (_skipAnimation)
		{
			_isAnimationGoing = false;
		}

		_isAnimationGoing = false;
		// The whole object is destroyed, so each hint runs its animation only once.
		Destroy(gameObject);
	}
}
