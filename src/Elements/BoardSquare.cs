/*
 * Stores a board square's column, row, square type and current tile in a separate BoardSquareData
 * record, and BoardSquare exposes that record through properties and the proxy interface.
 */
using Utils;

namespace Elements
{
    public class BoardSquareData
    {
        public int SquareColumn;
        public int SquareRow;
        public SquareType SquareType;
        public Tile CurrentTile;

        public BoardSquareData()
        {
        }
    }

    public class BoardSquare : IBoardSquareProxy
    {
        private BoardSquareData _boardSquareData = new BoardSquareData();

        public BoardSquare(int column, int row, SquareType squareType)
        {
            _boardSquareData.SquareColumn = column;
            _boardSquareData.SquareRow = row;
            _boardSquareData.SquareType = squareType;
            _boardSquareData.CurrentTile = null;
        }

        /// <summary>
        /// Copies position and type; the tile is copied as a reference, so the new square and rhs
        /// hold the same Tile object.
        /// </summary>
        public BoardSquare(BoardSquare rhs)
        {
            _boardSquareData.SquareColumn = rhs.Column;
            _boardSquareData.SquareRow = rhs.Row;
            _boardSquareData.SquareType = rhs.Type;
            _boardSquareData.CurrentTile = rhs._boardSquareData.CurrentTile;
        }

        public int Column
        {
            get { return _boardSquareData.SquareColumn; }
            set { _boardSquareData.SquareColumn = value; }
        }

        public int Row
        {
            get { return _boardSquareData.SquareRow; }
            set { _boardSquareData.SquareRow = value; }
        }

        public SquareType Type
        {
            get { return _boardSquareData.SquareType; }
        }

        /// <summary>
        /// True for every square type other than squareNormal.
        /// </summary>
        public bool NeedToComputeMultiplier()
        {
            return (_boardSquareData.SquareType != SquareType.squareNormal);
        }

        public Tile Tile
        {
            get { return _boardSquareData.CurrentTile; }
            set { _boardSquareData.CurrentTile = value; }
        }

        /// <summary>
        /// Read-only view of the same tile the Tile property sets; null while the square is empty.
        /// </summary>
        public ITileProxy TileProxy
        {
            get { return _boardSquareData.CurrentTile; }
        }
    }
}
