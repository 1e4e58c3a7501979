using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Add to the content of a ScrollRect which parent has StretchFiller: it will take up remaining area.
/// </summary>
public class ScrollContentFill : MonoBehaviour
{
    /// <summary>
    /// Stretches the content to at least the parent's height; content that is taller keeps its
    /// height and scrolls from the top.
    /// </summary>
    void Start()
    {
        if (transform.parent != null)
        {
            RectTransform transfrom = transform as RectTransform;
            var parentRect = (transform.parent.transform as RectTransform).rect;
            bool isScrollable = false;
            var wantedHeight = parentRect.height;
            if (transfrom.rect.height > wantedHeight)
            {
                wantedHeight = transfrom.rect.height;
                isScrollable = true;
            }

            transfrom.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, wantedHeight);

            ScrollRect scroll = GetComponentInParent<ScrollRect>();
            if (scroll != null)
            {
                //set actual position of the scroll
                Vector2 pos = scroll.normalizedPosition;
                // 1 is the top of the ScrollRect's normalized range and 0 the bottom.
                pos.y = isScrollable ? 1 : 0;
                scroll.normalizedPosition = pos;
            }
        }

    }
}
