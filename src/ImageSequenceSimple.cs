/*
 * Returns the sprite list, frame rate and loop flag set in the Unity inspector, exactly as stored.
 */
using System.Collections.Generic;
using UnityEngine;

public class ImageSequenceSimple : ImageSequence
{
    [SerializeField]
    private bool _repeat;

    [SerializeField]
    private List<Sprite> _spriteSequence;

    /// <summary>
    /// Defaults to 30 frames per second when no other value is set in the inspector.
    /// </summary>
    [SerializeField]
    private float _fps = 30.0f;

    public override List<Sprite> GetSpriteSequence()
    {
        return _spriteSequence;
    }

    public override float GetFPS()
    {
        return _fps;
    }

    public override bool GetRepeatable()
    {
        return _repeat;
    }
}
