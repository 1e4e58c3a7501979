/*
 * These are plain data holders for drawing board pieces. BoardElementDrawInfo keeps four texture
 * coordinates and four positions of one quad, and BoardArrowDrawInfo groups four of them by side.
 * TileElementDrawInfo keeps two position and UV pairs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
    public class BoardElementDrawInfo
    {
        public Vector2 UV0;
        public Vector2 UV1;
        public Vector2 UV2;
        public Vector2 UV3;
        public Vector2 Pos0;
        public Vector2 Pos1;
        public Vector2 Pos2;
        public Vector2 Pos3;
    }

    public class BoardArrowDrawInfo
    {
        public BoardElementDrawInfo Left;
        public BoardElementDrawInfo Top;
        public BoardElementDrawInfo Right;
        public BoardElementDrawInfo Bottom;
    }

    public class TileElementDrawInfo
    {
        public Vector2 UV0;
        public Vector2 UV1;
        public Vector2 Pos0;
        public Vector2 Pos1;
    }
}
