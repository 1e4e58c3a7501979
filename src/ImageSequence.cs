/*
 * Abstract component that supplies the sprite frames of an animation, its playback rate and
 * whether it loops.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ImageSequence : MonoBehaviour
{
    public abstract List<Sprite> GetSpriteSequence();
    public abstract float GetFPS();
    public abstract bool GetRepeatable();
}
