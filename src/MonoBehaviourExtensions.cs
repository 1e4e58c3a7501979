/*
 * Component helpers that toggle the owning GameObject only when its state differs, and find the
 * camera of the parent Canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public static class MonoBehaviourExtensions {

    public static void SetGameObjectActive(this Component component, bool active)
    {
        if(component == null || component.gameObject == null)
        {
            return;
        }

        if(component.gameObject.activeSelf != active)
        {
            component.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Null means either there is no parent Canvas or it is an overlay canvas, which renders
    /// without a camera.
    /// </summary>
    public static Camera GetCamera(this Component obj)
    {
        Canvas canvas = obj.GetComponentInParent<Canvas>();

        if (canvas == null)
        {
            return null;
        }

        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            return null;
        }

        return canvas.worldCamera;
    }
}
