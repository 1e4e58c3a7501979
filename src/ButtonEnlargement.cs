/*
 * Plays an enlarge animation on a clicked button and brings it, together with a sibling named
 * "Curtain", to the front of its parent. An animation event later turns both back to hidden and
 * sends the curtain to the back. Both steps drive each object's animator through the "isHidden"
 * bool.
 */
using UnityEngine;

public class ButtonEnlargement : MonoBehaviour
{
    private Animator _animation;
    public void Start()
    {
        _animation = GetComponent<UnityEngine.Animator>();
    }
    public void OnClick()
    {
        if (_animation != null)
        {
            _animation.enabled = true;
            _animation.SetBool("isHidden", false);
            Transform parent = transform.parent;
            Transform curtain = parent.Find("Curtain");
            if (curtain != null)
            {
                // The curtain is moved to the end first and the button after it, so the button
                // ends up last and is drawn above the curtain.
                curtain.transform.SetSiblingIndex(parent.childCount - 1);
                curtain.GetComponent<Animator>().enabled = true;
                curtain.GetComponent<Animator>().SetBool("isHidden", false);
            }
            transform.SetSiblingIndex(parent.childCount - 1);
        }
    }
    public void OnAnimationEvent()
    {
        if (_animation != null)
        {
            // Acts only while the button is still shown, so a repeated event does nothing until
            // the next click.
            if (!_animation.GetBool("isHidden"))
            {
                _animation.SetBool("isHidden", true);
                Transform parent = transform.parent;
                Transform curtain = parent.Find("Curtain");
                if (curtain != null)
                {
                    curtain.transform.SetSiblingIndex(0);
                    curtain.GetComponent<Animator>().SetBool("isHidden", true);
                }
            }
        }
    }
}
