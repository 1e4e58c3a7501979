/*
 * Plays the score reveal for a placed move. Each tile of the first word pulses in turn, extra
 * square animations play where the delegate asks, a badge with the move's total pops in, and the
 * delegate is told when all of this is done. PlayScoreCounting stores the delegate and starts
 * PlayScore, which starts the tile and badge coroutines. All of them read _skipAnimation, which
 * SkipAnimation sets to snap each running effect to its end state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Elements;
using cyteria.bellevo.framework;
using Game;
using UnityEngine;
using Utils;
using Widgets;
using Board = Widgets.Board;
using Tile = Widgets.Tile;

public class ScoreCountAnimation : MonoBehaviour, UI.ISkippableAnimation
{
	/// <summary>
	/// Set by the caller of PlayScoreCounting. It gives the badge style, whether the 50-point bingo
	/// bonus applies, whether temporary tiles come first, and which squares get the extra animation
	/// and with what sprite, and it receives the completion call.
	/// </summary>
	public interface IDelegate
	{
		void OnScoreCountAnimationComplete();
		ScoreBadge.Style GetScoreCountBadgeStyle();
		bool NeedShowBingo();

		bool IsShowingTemporary();
		bool NeedShowAdditionalSquareAnimation(Point tilePositionInGrid);
		Sprite GetSpecialSquareSprite(Point squarePosition);
	}

	[SerializeField] private Board _board;
	[SerializeField] private GameObject _advancedAnimationParent;
	/// <summary>
	/// Loaded from Resources the first time it is needed, then reused for every later extra square
	/// animation.
	/// </summary>
	private GameObject _additionalTileAnimationObject;

	private const string ADDITIONAL_TILE_ANIMATION_PREFAB_PATH = "Prefabs/UI/Game/AdditionalBoardSquareAnimation";
	[SerializeField] public float _tileMaxScaleToNormalScaleRatio = 1.3f;
	[SerializeField] public float _tileMinScaleToNormalScaleRatio = 0.8f;
	[SerializeField] public float _tileScaleChangeTime = 0.3f;
	[SerializeField] public float _delayBetweenTiles = 0.05f;
	[SerializeField] public float _scoreBadgeMaxScaleToNormalScaleRatio = 1.2f;
	[SerializeField] public float _scoreBadgeMinScaleToNormalScaleRatio = 0.8f;
	[SerializeField] public float _scoreBadgeScaleChangeTime = 0.5f;

	private bool _isAnimationGoing = false;
	public bool IsAnimationGoing { get { return _isAnimationGoing; } }

	private bool _skipAnimation = false;

	private ScoreCountAnimation.IDelegate _delegate;

	private bool _scoreBadgeAnimationComplete = false;

	public void PlayScoreCounting (List<ScrabbleWord> words, IDelegate animationDelegate)
	{
		_delegate = animationDelegate;
		_isAnimationGoing = true;
		_skipAnimation = false;

		StartCoroutine (PlayScore (words));
	}

	public void SkipAnimation ()
	{
		_skipAnimation = true;
	}

	/// <summary>
	/// If the component is disabled while a skipped animation is still marked as running,
	/// completion is reported here. Deactivating the GameObject stops the coroutines this object
	/// started, so PlayScore may never reach its own call.
	/// </summary>
	private void OnDisable ()
	{
		if (_isAnimationGoing)
		{
			if (_skipAnimation)
			{
				if (_delegate != null)
				{
					_delegate.OnScoreCountAnimationComplete ();
				}
			}
		}
	}

	private IEnumerator WaitWhileTrue (Func<bool> action)
	{
		if (action == null)
		{
			yield break;
		}

		while (action()) {
			yield return null;
		}
	}

	private IEnumerator WaitWhileTrueFor (Func<bool> action, float delay)
	{
		if (action == null)
		{
			yield break;
		}

		float startTime = Time.time;
		while (action() && Time.time < startTime + delay) {
			yield return null;
		}
	}

	/// <summary>
	/// With showTemporary set, the temporary tile at the tile's column and row is preferred, and
	/// the placed tile is the fallback. Null is returned when the tile, board, board link or board
	/// square is missing.
	/// </summary>
	private GameObject GetTileObject(bool showTemporary, PlayData tile)
	{
		if (tile == null)
		{
			Debug.LogError("Can't cast to PlayData");
			return null;
		}

		if (_board == null || _board.BoardLink == null)
		{
			return null;
		}

		IBoardSquareProxy boardSquare = _board.BoardLink.GetBoardSquareProxy(new Point(tile.Column, tile.Row));

		if (boardSquare == null)
		{
			return null;
		}

		GameObject tileGameObject = showTemporary ? _board.GetTemporaryTileAt(tile.Column, tile.Row) : _board.GetTileAt(tile.Column, tile.Row);
		if (showTemporary && tileGameObject == null)
		{
			tileGameObject = _board.GetTileAt(tile.Column, tile.Row);
		}

		return tileGameObject;
	}

	/// <summary>
	/// Runs three phases of _tileScaleChangeTime / 3 each: from start to max with alpha rising,
	/// from max to min, and from min back to start. With the defaults, a tile of scale 1 reaches
	/// 1.3 at 0.1 s, 0.8 at 0.2 s and 1 at 0.3 s.
	/// </summary>
	private IEnumerator ChangeTileScale(GameObject tileGameObject)
	{
		Vector3 startScale = tileGameObject.transform.localScale;

		Vector3 minScale = startScale;
		minScale *= _tileMinScaleToNormalScaleRatio;

		Vector3 maxScale = startScale;
		maxScale *= _tileMaxScaleToNormalScaleRatio;

		float startToMaxScaleTime = _tileScaleChangeTime / 3f;
		float maxToMinScaleTime = _tileScaleChangeTime / 3f;
		float minToStartScaleTime = _tileScaleChangeTime / 3f;

		float currentTime = 0;

		CanvasGroup tileCanvasGroup = tileGameObject.GetComponent<CanvasGroup>();
		if (tileCanvasGroup != null)
		{
			tileCanvasGroup.alpha = 0;
		}

		while (tileGameObject.transform.localScale != maxScale) {
			// A skip restores the start scale and full alpha at once. The later phases see the
			// same flag and end at the start scale too.
			if (_skipAnimation)
			{
				tileGameObject.transform.localScale = startScale;

				if (tileCanvasGroup != null)
				{
					tileCanvasGroup.alpha = 1f;
				}

				break;
			}

			currentTime += Time.deltaTime;
			tileGameObject.transform.localScale = Vector3.Lerp(startScale, maxScale, currentTime / startToMaxScaleTime);

			// Alpha follows how far the scale has grown: at scale 1.15 against a 1.3 max it is
			// about 0.88.
			float opacity = tileGameObject.transform.localScale.x / maxScale.x;
			if (tileCanvasGroup != null)
			{
				tileCanvasGroup.alpha = opacity;
			}

			yield return null;
		}
		currentTime = 0;

		while (tileGameObject.transform.localScale != minScale) {
			if (_skipAnimation)
			{
				tileGameObject.transform.localScale = startScale;
				break;
			}

			currentTime += Time.deltaTime;
			tileGameObject.transform.localScale = Vector3.Lerp (maxScale, minScale, currentTime / maxToMinScaleTime);
			yield return null;
		}
		currentTime = 0;

		while (tileGameObject.transform.localScale != startScale) {
			if (_skipAnimation)
			{
				tileGameObject.transform.localScale = startScale;
				break;
			}
			
			currentTime += Time.deltaTime;
			tileGameObject.transform.localScale = Vector3.Lerp (minScale, startScale, currentTime / minToStartScaleTime);
			yield return null;
		}
	}

	/// <summary>
	/// Grows the badge from zero scale to max with alpha rising, dips to min, then settles at its
	/// scale on entry. Each phase takes a third of _scoreBadgeScaleChangeTime, about 0.17 s with
	/// the default.
	/// </summary>
	private IEnumerator ChangeScoreBadgeScale(GameObject scoreBadgeGameObject)
	{
		Vector3 finalScale = scoreBadgeGameObject.transform.localScale;

		Vector3 minScale = finalScale;
		minScale *= _scoreBadgeMinScaleToNormalScaleRatio;

		Vector3 maxScale = finalScale;
		maxScale *= _scoreBadgeMaxScaleToNormalScaleRatio;

		float zeroToMaxScaleTime = _scoreBadgeScaleChangeTime / 3f;
		float maxToMinScaleTime = _scoreBadgeScaleChangeTime / 3f;

		CanvasRenderer scoreBadgeRenderer = scoreBadgeGameObject.GetComponent<CanvasRenderer> ();
		if (scoreBadgeRenderer != null)
		{
			scoreBadgeRenderer.SetAlpha (0);
		}

		float currentTime = 0;

		while (scoreBadgeGameObject.transform.localScale != maxScale) {
			if (_skipAnimation)
			{
				scoreBadgeGameObject.transform.localScale = finalScale;
				if (scoreBadgeRenderer != null)
				{
					scoreBadgeRenderer.SetAlpha (1);
				}

				// The completion flag is set on every skip path as well as at the end, so the wait
				// in PlayScore is released.
				_scoreBadgeAnimationComplete = true;
				break;
			}

			currentTime += Time.deltaTime;
			scoreBadgeGameObject.transform.localScale = Vector3.Lerp(Vector3.zero, maxScale, currentTime / zeroToMaxScaleTime);

			float opacity = scoreBadgeGameObject.transform.localScale.x / maxScale.x;
			if (scoreBadgeRenderer != null)
			{
				scoreBadgeRenderer.SetAlpha (opacity);
			}

			yield return null;
		}
		currentTime = 0;

		while (scoreBadgeGameObject.transform.localScale != minScale) {
			if (_skipAnimation)
			{
				scoreBadgeGameObject.transform.localScale = finalScale;
				_scoreBadgeAnimationComplete = true;
				break;
			}

			currentTime += Time.deltaTime;
			scoreBadgeGameObject.transform.localScale = Vector3.Lerp (maxScale, minScale, currentTime / maxToMinScaleTime);
			yield return null;
		}
		currentTime = 0;

		while (scoreBadgeGameObject.transform.localScale != finalScale) {
			if (_skipAnimation)
			{
				scoreBadgeGameObject.transform.localScale = finalScale;
				_scoreBadgeAnimationComplete = true;
				break;
			}

			currentTime += Time.deltaTime;
			scoreBadgeGameObject.transform.localScale = Vector3.Lerp (minScale, finalScale, currentTime / maxToMinScaleTime);
			yield return null;
		}

		_scoreBadgeAnimationComplete = true;
	}

	/// <summary>
	/// A null list reports completion at once. A non-null list needs at least one word for First.
	/// </summary>
	private IEnumerator PlayScore(List<ScrabbleWord> words)
	{
		if (words == null)
		{
			_delegate.OnScoreCountAnimationComplete ();
			yield break;
		}

		ActivityManager.SpeedupSignal.Send();

		// The total is the sum of every word's points plus 50 for bingo, so words of 12 and 8
		// points with bingo show 70.
		int totalScore = 0;
		foreach (ScrabbleWord word in words)
		{
			totalScore += word.WordPoints;
		}

		if (_delegate.NeedShowBingo())
		{
			totalScore += 50;
		}

		_board.ResetScores ();

		// Only the first word's tiles are animated; the other words count only toward the total.
		ScrabbleWord mainWord = words.First ();

		float additionalDurationLength = 0;
		List<GameObject> additionalAnimations = new List<GameObject>();

		for (int i = 0; i < mainWord.PlayData.Count; ++i)
		{
			// A skip stops pulsing further tiles, but the badge is still shown and completion is
			// still reported.
			if (_skipAnimation)
			{
				break;
			}

			PlayData tile = mainWord.PlayData [i] as PlayData;
			GameObject tileGameObject = GetTileObject (_delegate.IsShowingTemporary(), tile);

			if (tileGameObject == null)
			{
				// A tile with no object is passed over; the rest, the badge and the completion still run.
				continue;
			}

			Point tileCoordinate = new Point (tile.Column, tile.Row);

			// The pulse is not awaited, so pulses overlap, each starting _delayBetweenTiles after
			// the one before.
			StartCoroutine (ChangeTileScale (tileGameObject));

			if (_delegate.NeedShowAdditionalSquareAnimation (tileCoordinate))
			{
				Tile tileComponent = tileGameObject.GetComponent<Tile> ();

				GameObject additionalAnimation = CreateAdditionalSquareAnimation (tile.Column, tile.Row, tileComponent);
				float newLength = 0;

				// On success, the remaining wait becomes this clip's length and replaces any time
				// left over from an earlier tile's clip.
				bool playedSuccessfully = TryStartAnimation (additionalAnimation, ref newLength);
				if (playedSuccessfully)
				{
					additionalDurationLength = newLength;
					additionalAnimations.Add (additionalAnimation);
				}
				else
				{
					Destroy (additionalAnimation);
				}
			}

			yield return new WaitForSeconds (_delayBetweenTiles);
			// Counts the wait down by the tile delay, stopping at 0: a 0.5 s clip with the 0.05 s
			// delay leaves 0.45 s, then 0.40 s after the next tile.
			if (additionalDurationLength > _delayBetweenTiles)
			{
				additionalDurationLength -= _delayBetweenTiles;
			}
			else
			{
				additionalDurationLength = 0;
			}
		}

		// Waits out what is left of the last started extra animation before removing them all and
		// showing the badge.
		yield return new WaitForSeconds (additionalDurationLength);

		foreach (GameObject removingAnimation in additionalAnimations)
		{
			Destroy (removingAnimation);
		}
				
		TileScoreBadge scoreBadge = _board.ShowScore (mainWord, _delegate.GetScoreCountBadgeStyle(), totalScore);
		AudioSignals.Instance.ScoreRewardWord.Send ();

		_scoreBadgeAnimationComplete = false;
		// With no badge or badge image, the pulse is passed over and completion follows at once.
		if (scoreBadge != null && scoreBadge.ScoreImage != null)
		{
			StartCoroutine (ChangeScoreBadgeScale (scoreBadge.ScoreImage.gameObject));
			yield return StartCoroutine (WaitWhileTrue (delegate() {
				return !_scoreBadgeAnimationComplete && !_skipAnimation;
			}));
		}

		_isAnimationGoing = false;
		_delegate.OnScoreCountAnimationComplete ();
	}

	/// <summary>
	/// Instantiates the cached prefab and uses the delegate's sprite when one is given. It parents
	/// the object under _advancedAnimationParent, keeping its world position, and then lines it up
	/// with the tile's RectTransform.
	/// </summary>
	private GameObject CreateAdditionalSquareAnimation(int column, int row, Tile tile)
	{
		if (_additionalTileAnimationObject == null)
		{
			_additionalTileAnimationObject = Resources.Load (ADDITIONAL_TILE_ANIMATION_PREFAB_PATH) as GameObject;
		}

		Point position = new Point (column, row);
		Vector2 snapPosition = _board.CalculateSnapPosition (position, Vector2.zero);

		GameObject animationObject = Instantiate (_additionalTileAnimationObject) as GameObject;

		UnityEngine.UI.Image spriteImage = animationObject.GetComponentInChildren<UnityEngine.UI.Image> ();
		Sprite sprite = _delegate.GetSpecialSquareSprite (position);
		if (sprite != null)
		{
			spriteImage.sprite = sprite;
		}

		RectTransform animationRectTransform = animationObject.GetComponent<RectTransform> ();
		animationRectTransform.SetParent(_advancedAnimationParent.transform, true);

		UIUtils.UpdateClonePosition (tile.transform as RectTransform, animationRectTransform);

		return animationObject;
	}

	/// <summary>
	/// Writes the clip length into duration only when an Animation component is present. Otherwise
	/// it returns false, and the caller destroys the object.
	/// </summary>
	private bool TryStartAnimation (GameObject additionalAnimation, ref float duration)
	{
		bool playedSuccessfully = false;
		Animation animation = additionalAnimation.GetComponent<Animation>();
		if (animation != null)
		{
			duration = animation.clip.length;
			animation.Play ();

			playedSuccessfully = true;
		}

		return playedSuccessfully;
	}
}
