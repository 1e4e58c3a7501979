using UnityEngine;

namespace Widgets
{
    /// <summary>
    /// One piece of a board style's texture: TileId names what it draws (a cell kind, an arrow, the
    /// background…), and Index orders the pieces drawn for the same cell.
    /// </summary>
    [System.Serializable]
    public class BoardElement
    {
        public string TileId;
        public int Index;
        public Rect TileRect;
        public Vector2 Size;
        public Vector2 Offset;
    }
}
