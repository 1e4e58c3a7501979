/*
 * Holds a 15 by 15 grid of characters for a puzzle's starting board, where '\0' marks an empty
 * cell. ParseJson fills it from a JSONDataReader and then records whether any cell is set,
 * GetTileAt reads one cell with a bounds check, and Clear empties the grid and the flag.
 */
using Utils;

namespace Game
{
    public class PuzzleBoard
    {
        public PuzzleBoard()
        {
            _hasPreSetupBoard = false;
        }

        /// <summary>
        /// Returns false and leaves value unchanged when row or col is outside 0 to 14.
        /// </summary>
        public bool GetTileAt(int row, int col, ref char value)
        {
            if (CheckIndex(row, col))
            {
                value = _rows[row, col];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Expects an array named name holding exactly 15 rows, each an array of exactly 15
        /// strings, and stores the first character of each string in its cell. An empty string
        /// leaves that cell as it was, while a wrong length, an empty array or a failed read sets
        /// result to false, which stops both loops and clears the whole board.
        /// </summary>
        public bool ParseJson(string name, JSONDataReader reader)
        {
            bool result = true;
            // board is 15x15
            var arraySize = reader.BeginArray(name, null);
            if (arraySize > 0)
            {
                result = result && (arraySize == BOARD_SIZE);
                for (int rowIndex = 0; rowIndex < arraySize && result; ++rowIndex)
                {
                    var rowSize = reader.BeginArray(null, null);
                    if (rowSize > 0)
                    {
                        result = result && (rowSize == BOARD_SIZE);
                        for (int colIndex = 0; colIndex < rowSize && result; ++colIndex)
                        {
                            if (CheckIndex(rowIndex, colIndex))
                            {
                                string value = string.Empty;
                                // Once result is false, && skips the Read, so no further value is
                                // consumed.
                                result = result && reader.Read(string.Empty, ref value);
                                if (result && value.Length > 0)
                                    _rows[rowIndex, colIndex] = value[0];
                            }
                            else
                            {
                                result = false;
                            }
                            reader.GoToNextArrayElement();
                        }
                        reader.EndArray();
                    }
                    else
                    {
                        result = false;
                    }
                    reader.GoToNextArrayElement();
                }
                reader.EndArray();
            }
            else
            {
                result = false;
            }

            if (result)
            {
                CheckPreSetup();
            }
            else
            {
                Clear();
            }
            return result;
        }

        public bool CheckIndex(int row, int col)
        {
            return 0 <= row && row < BOARD_SIZE && 0 <= col && col < BOARD_SIZE;
        }

        public void Clear()
        {
            _hasPreSetupBoard = false;
            for (int y = 0; y < BOARD_SIZE; ++y)
            {
                for (int x = 0; x < BOARD_SIZE; ++x)
                {
                    _rows[y,x] = '\0';
                }
            }
        }

        public bool HasPreSetupBoard
        {
            get { return _hasPreSetupBoard; }
        }

        /// <summary>
        /// The break leaves only the inner loop, but the flag stays true once any non-empty cell is
        /// found.
        /// </summary>
        protected void CheckPreSetup()
        {
            _hasPreSetupBoard = false;
            for (int y = 0; y < BOARD_SIZE; ++y)
            {
                for (int x = 0; x < BOARD_SIZE; ++x)
                {
                    if (_rows[y, x] != '\0')
                    {
                        _hasPreSetupBoard = true;
                        break;
                    }
                }
            }
        }


        public const int BOARD_SIZE = 15;
        private bool _hasPreSetupBoard;
        private char[,] _rows = new char[BOARD_SIZE, BOARD_SIZE];

    }

}
