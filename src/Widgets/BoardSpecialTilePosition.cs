/*
 * Serializable record linking a board cell, given by row and column, to a special tile index; the
 * constructor takes column before row.
 */
using System;
// ReSharper disable CheckNamespace

namespace Widgets
{
    [Serializable]
    public class BoardSpecialTilePosition
    {
        public int Row;
        public int Column;
        public int Index;

        public BoardSpecialTilePosition(int column, int row, int index)
        {
            Row = row;
            Column = column;
            Index = index;
        }
    }
}
