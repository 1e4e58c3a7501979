/*
 * Exposes a drag threshold set in the inspector through IDragThresholdSetup, defaulting to (-1,
 * -1).
 */
using UnityEngine;
using UnityEngine.EventSystems;

internal class DragThresholdSetup : UIBehaviour, IDragThresholdSetup {
    [SerializeField]
    private Vector2 _dragThreshold = new Vector2(-1, -1);
    public Vector2 DragThreshold {
        get {
            return _dragThreshold;
        }
    }
}
