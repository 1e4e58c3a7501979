using Elements;
using UnityEngine;

namespace Widgets
{
    /// <summary>
    /// Serialized so the element list can be edited in the inspector as part of a style.
    /// </summary>
    [System.Serializable]
    public class TileElement
    {
        public int Index;
        public TileElementKind Kind;
        public Rect TileRect;
        public Vector2 Size;
        public Vector2 Offset;
    }
}
