/*
 * Plays an ImageSequence on the sibling Image by swapping overrideSprite at the sequence's frame
 * rate. Play resets the index and countdown. Update shows one frame each time the countdown runs
 * out, and at the end the sequence either loops or stops. Enabling the component restores the
 * current frame, and disabling it clears the override.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class AnimatorImageSequence : MonoBehaviour {

    [SerializeField]
    private ImageSequence _currenImageSequence;

	[SerializeField]
	private Boolean _isPlaying;
    private float _deltaTimeCountdown;

	private Int32 _currentSpriteIndex;

    private Image _image;


	public void Play(ImageSequence imageSequence){
		_currenImageSequence = imageSequence;
		_currentSpriteIndex = 0;
		_deltaTimeCountdown = 0f;
		_isPlaying = true;
	}

    void Awake()
    {
        _image = this.GetComponent<Image>();
		_currentSpriteIndex = 0;
		_deltaTimeCountdown = 0f;
    }

    void Update()
    {
		if (!_isPlaying || _currenImageSequence==null) 
		{
			return;
		}
        _deltaTimeCountdown -= Time.deltaTime;
        if (_deltaTimeCountdown <= 0)
        {
            // Adding the interval instead of assigning it carries the overshoot over: at 10 FPS a
            // countdown of -0.02 becomes 0.08. At most one frame advances per Update.
            _deltaTimeCountdown += 1f / _currenImageSequence.GetFPS();
            List<Sprite> sprites = _currenImageSequence.GetSpriteSequence();
			// An empty sequence sets no sprite; the index then passes the count and loops back to
			// 0 or stops playback.
			if (sprites.Count > _currentSpriteIndex)
            {
				_image.overrideSprite = sprites[_currentSpriteIndex];
            }
            _currentSpriteIndex++;
			if (_currentSpriteIndex >= sprites.Count)
            {
                if (_currenImageSequence.GetRepeatable())
                {
					_currentSpriteIndex = 0;
                }
                else
                {
                    _isPlaying = false;
                }
            }
        }
    }

    void OnEnable()
    {
        //to restore sprite on reactivated item
		if (_isPlaying&&_currenImageSequence!=null) {
			List<Sprite> sprites = _currenImageSequence.GetSpriteSequence();
            if (sprites.Count > _currentSpriteIndex)
            {
                _image.overrideSprite = sprites[_currentSpriteIndex];
            }
        }
    }

    void OnDisable()
    {
        // With the override cleared, the Image shows its own sprite while disabled.
        _image.overrideSprite = null;
    }
}
