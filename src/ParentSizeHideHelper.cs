/*
 * Activates ControlledObject only while this RectTransform has both width and height above 0.01,
 * in the editor as well as at runtime. A size change only raises a flag, and the check runs in the
 * next Update, so several changes in one frame cost a single check.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
[RequireComponent (typeof(RectTransform))]
public class ParentSizeHideHelper : UIBehaviour
{
    public GameObject ControlledObject;

    [System.NonSerialized]
    private bool _updateNeeded = false;
    private const float _threshold = 0.01f;

    private void UpdateControl ()
    {
        if (ControlledObject != null)
        {
            Rect rect = (transform as RectTransform).rect;
            bool enable = rect.height > _threshold && rect.width > _threshold;
            ControlledObject.SetActive (enable);
        }
    }

    // UNITY
    protected override void OnRectTransformDimensionsChange ()
    {
        base.OnRectTransformDimensionsChange ();
        _updateNeeded = true;
    }

    protected void Update ()
    {
        if (_updateNeeded == true)
        {
            _updateNeeded = false;
            UpdateControl ();
        }
    }

}
