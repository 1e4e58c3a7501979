/*
 * Shrinks the font of a list of UI Text elements when this RectTransform, in portrait, is wider
 * relative to its height than a configured base aspect ratio. It recalculates on Start and on each
 * orientation-change signal, and skips the work when the ratio has not changed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ViewContentResizer : MonoBehaviour
{
    [SerializeField] private float baseAspectRatio;
    /// <summary>
    /// The last aspect ratio applied; an exact match with the new ratio skips the font update.
    /// </summary>
    [SerializeField] private float currentAscectRatio;
    [SerializeField] private int baseFontSize;
    [SerializeField] private int currentFontSize;
    [SerializeField] private List<Text> textElements = new List<Text>();
    
    private void Start()
    {
        cyteria.bellevo.framework.Singleton<Game.UISignals>.Instance.OrientationChanged.AddListener(UpdateElements);
        UpdateElements();
    }

    private void OnDestroy()
    {
        // Skips unsubscribing when the signals singleton is already null, for example during
        // shutdown.
        if(cyteria.bellevo.framework.Singleton<Game.UISignals>.Instance != null)
        {
            cyteria.bellevo.framework.Singleton<Game.UISignals>.Instance.OrientationChanged.RemoveListener(UpdateElements);
        }
    }

    public void UpdateElements()
    {
        // In landscape nothing happens, so the last font size set in portrait stays in effect.
        if(cyteria.bellevo.framework.Singleton<cyteria.bellevo.framework.DisplayManager>.Instance.IsPortrait)
        {
            RectTransform rect = GetComponent<RectTransform>();
			float aspect = rect.rect.size.x / rect.rect.size.y;

            if(aspect != currentAscectRatio)
            {
                currentAscectRatio = aspect;
                currentFontSize = GetFontSize(currentAscectRatio);
                UpdateTextFont(currentFontSize);
            }
        }
    }

    private int GetFontSize(float aspectRatio)
    {
        int fontSize = baseFontSize;

        // A ratio at or below the base keeps baseFontSize; a wider one scales it by base over
        // current. For example, base 0.5, aspect 0.6 and size 30 give 30 × 0.5 / 0.6 = 25.
        if(baseAspectRatio < aspectRatio)
        {
            fontSize = Mathf.RoundToInt(fontSize * baseAspectRatio / aspectRatio);
        }

        return fontSize;
    }

    private void UpdateTextFont(int fontSize)
    {
        foreach(Text text in textElements)
        {
            text.fontSize = fontSize;
        }
    }
}
