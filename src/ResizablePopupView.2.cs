/*
 * Popup base that adds an empty virtual orientation-change hook for subclasses to override.
 */
using UnityEngine;

public class ResizablePopupView : ClickableView {
    public ResizablePopupView() {
    }
    public virtual void OnOrientationChanged() {
    }
}
