/*
 * Provides a UI graphic that draws nothing, because OnPopulateMesh clears the mesh, yet still
 * takes part in raycasts as a Graphic. It can optionally push its own renderer color onto child
 * graphics. On enable and on every Update it compares the canvas renderer color with the last
 * color it pushed. Only when the color has changed does it set it on the direct children, or on
 * all descendants when recursive control is on.
 */
using UnityEngine.UI;
using UnityEngine;

public class ClickArea : Graphic {

    [SerializeField]
    private bool _controlChildColor;
    [SerializeField]
    private bool _recursiveColorControl;
    [System.NonSerialized]
    private Color _rendererColor;

    public bool ControlChildColor {
        get {
            return _controlChildColor;
        }
        set {
            _controlChildColor = value;
        }
    }

    public bool RecursiveColorControl {
        get {
            return _recursiveColorControl;
        }
        set {
            _recursiveColorControl = value;
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        CheckColorChanged();
    }

    public void Update() {
        CheckColorChanged();
    }

    private void CheckColorChanged() {
        if (_controlChildColor) {
            var color = canvasRenderer.GetColor();
            // Comparing first avoids touching every child renderer each frame when nothing
            // changed.
            if (_rendererColor != color) {
                _rendererColor = color;
                ChangeChildColor(rectTransform, _rendererColor, _recursiveColorControl);
            }
        }
    }

    private static void ChangeChildColor(RectTransform parent, Color color, bool recursive) {
        for (int i = 0; i < parent.childCount; i++) {
            var child = parent.GetChild(i) as RectTransform;
            Graphic graphic = child.GetComponent<Graphic>();
            if (graphic != null) {
                graphic.canvasRenderer.SetColor(color);
            }
            if (recursive) {
                // The walk is depth-first, so each child's subtree is colored before its next
                // sibling.
                ChangeChildColor(child, color, recursive);
            }
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh) {
        vh.Clear();
    }
}
