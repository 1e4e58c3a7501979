/*
 * Keeps, for an AI player, a bitmask per board square telling which letter indices may be placed
 * there so that the vertical word through that square is in a dictionary. Masks live in two
 * layers, one per orientation; SwitchBoardRepresentation transposes the squares so the same
 * up-and-down scanning code serves both directions. After tiles are placed with SetTileOnBoard,
 * UpdateCrossCheck recomputes only the squares around a play, while RegenerateAllCrossCheckOnBoard
 * rebuilds every run in both orientations. Each recomputation finds the empty squares at the ends
 * of a vertical run, gathers the letters on either side, and tests every letter against the common
 * and exotic dictionaries.
 */
using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Elements;
using Engine;
using Utils;
using Dictionary;

namespace AI
{
    //---------------------------------------
    public class AIBoard : Board
  {
    private LangID _language;
    private TilePool _tilePool;
    /// <summary>
    /// Indexed [orientation, column, row]; bit n set means letter index n is allowed at that square
    /// in that orientation. Every bit for the language's letters starts set.
    /// </summary>
    private int[,,] _crossCheck;
    //---------------------------------------
    //---------------------------------------
    public AIBoard(LangID language)
    {  
      _language = language;
      // Builds its own pool from the language; SetTileOnBoard resolves tile ids through whichever
      // pool is held.
      _tilePool = new TilePool(language, null);
      InitCrossChecks();
    }
    //---------------------------------------
    public AIBoard(LangID language, TilePool tilePool)
    {  
      _language = language;
      _tilePool = tilePool;
      InitCrossChecks();
    }

    //---------------------------------------
    public LangID Language
    {
      get { return _language; }
    }

    //---------------------------------------
    public void SetTileOnBoard(PlayData playData)
    {
      //found the tile in the board
      int columnIdx = playData.Column;
      int rowIdx = playData.Row;

      if (LogExtensions.IsLogEnabled(this))
      {
        // The range check runs only when logging is enabled and only reports; the placement below
        // still uses the given indices.
        if (columnIdx >= BoardDefines.kBoardDimension || rowIdx >= BoardDefines.kBoardDimension)
        {
          this.LogError("Board::SetTileOnBoard(Tile* tile, Point position), invalid position.");
        }
      }
      //set the new tile on the board
      Tile tile = _tilePool.GetTile(playData.TileId);
      // A joker takes the letter chosen in the play, so later prefix and suffix scans read that
      // letter.
      if (tile.IsJoker)
      {
        tile.Letter = playData.Letter;
      }
      _boardSquares[columnIdx, rowIdx].Tile = tile;
    }

    //---------------------------------------
    public void SwitchBoardRepresentation(List<PlayData> playedData)
    {
      // Toggles between the two orientations (0 to 1, 1 to 0), which also selects the cross-check
      // layer that GetCrossCheckSquareValue and SetCrossCheckAtSquare use.
      _boardRepresentation = (BoardRepresentation)(((int)_boardRepresentation + 1) % 2);

      for (int col = 0; col < BoardDefines.kBoardDimension; ++col)
      {
        // Starting at col + 1 visits each off-diagonal pair once, so each pair is swapped exactly
        // once and the diagonal stays put; each moved square gets its Column and Row rewritten to
        // its new indices.
        for (int row = col + 1; row < BoardDefines.kBoardDimension; ++row)
        {
          BoardSquare temp = _boardSquares[col, row];

          _boardSquares[col, row] = _boardSquares[row, col];
          _boardSquares[col, row].Column = col;
          _boardSquares[col, row].Row = row;

          _boardSquares[row, col] = temp;
          _boardSquares[row, col].Column = row;
          _boardSquares[row, col].Row = col;
        }
      }

      // Now update PlayData orientation
      if (playedData != null)
      {
        // Play coordinates are swapped too, so they keep naming the same squares in the transposed
        // board; a null list skips this, as RegenerateAllCrossCheckOnBoard passes.
        foreach (PlayData data in playedData)
        {
          int tempValue = data.Column;
          data.Column = data.Row;
          data.Row = tempValue;
        }
      }
    }

    //---------------------------------------
    public bool IsSquareAnAnchor(int columnIdx, int rowIdx)
    {
      if (LogExtensions.IsLogEnabled(this))
      {
        if (columnIdx >= BoardDefines.kBoardDimension || rowIdx >= BoardDefines.kBoardDimension)
        {
          this.LogError("AIBoard::IsSquareAnAnchor: invalid position.");
        }
      }
      // A square in the last column has no right neighbour, so it is never an anchor.
      if (columnIdx + 1 >= BoardDefines.kBoardDimension) return false;
      // An anchor sits directly left of a tile and is either empty or in column 0; e.g. a tile at
      // (5,3) with (4,3) empty makes (4,3) an anchor, and column 0 qualifies whenever column 1
      // holds a tile, occupied or not.
      return (columnIdx == 0 || !HasTileAt(new Point(columnIdx, rowIdx))) && HasTileAt(new Point(columnIdx + 1, rowIdx));
    }

    //---------------------------------------
    public bool IsSquareACrossCheckAnchor(int columnIdx, int rowIdx)
    {
      if (LogExtensions.IsLogEnabled(this))
      {
        if (columnIdx >= BoardDefines.kBoardDimension || rowIdx >= BoardDefines.kBoardDimension)
        {
          this.LogError("AIBoard::IsSquareACrossCheckAnchor: invalid position.");
        }
      }
      // Cross Check squares must be empty squares with a tile above or below them.
      if (HasTileAt(new Point(columnIdx, rowIdx))) return false;

      bool isCrossCheckAnchor = false;
      // Needs a tile directly above or below, bounds-checked at both ends, and then empty squares
      // on both horizontal sides; column 14 is treated as the right edge.
      if ((rowIdx >= 1 && HasTileAt(new Point(columnIdx, rowIdx - 1))) || (rowIdx + 1 < BoardDefines.kBoardDimension && HasTileAt(new Point(columnIdx, rowIdx + 1))))
      {
        isCrossCheckAnchor = (columnIdx == 0 || !HasTileAt(new Point(columnIdx - 1, rowIdx))) && (columnIdx == 14 || !HasTileAt(new Point(columnIdx + 1, rowIdx)));
      }
      else if (columnIdx == 7 && rowIdx == 7)
      {
        // On the first play, the cross check square is the center of the board.
        isCrossCheckAnchor = true;
      }

      return isCrossCheckAnchor;
    }

    //---------------------------------------
    public bool IsLetterACrossCheckAt(int letter, int columnIdx, int rowIdx)
    {
      // The letter is normalized through the dictionary helper before it becomes a bit position;
      // e.g. index 2 tests mask 4 of the square's value in the current orientation.
      letter = Dict.GetLetterWithAlphabetValueOnly(letter);
      return (GetCrossCheckSquareValue(columnIdx, rowIdx) & (1 << letter)) >= 1;
    }

    //---------------------------------------
    public int GetCrossCheckSquareValue(int columnIdx, int rowIdx)
    {
      return _crossCheck[(int)_boardRepresentation, columnIdx, rowIdx];
    }

    //---------------------------------------
    public void UpdateCrossCheck(List<PlayData> playedData)
    {
      if (LogExtensions.IsLogEnabled(this))
      {
        if (playedData.Count < 1)
        {
          this.LogError("AIBoard::UpdateCrossCheck: playedData list is empty.");
        }
      }
      // A vertical play is transposed first, so in the loop below the play always lies along a row
      // and each tile's up-and-down scan covers the perpendicular word through it.
      bool hasToUpdateRow = ElementsUtils.GetPlayingTilesOrientation(playedData, this) == Orientation.vertical ? true : false;

      if(hasToUpdateRow)
      {
        SwitchBoardRepresentation(playedData);
      }

      char[] prefix = new char[BoardDefines.kBoardDimension];
      char[] suffix = new char[BoardDefines.kBoardDimension];

      // Find cross checks for all played tiles
      foreach (PlayData data in playedData)
      {
        FindCrossCheck(data.Column, data.Row, ref prefix, ref suffix);
      }

      // Transposing puts the play itself along a column; one call on the first tile walks the
      // whole run, updating the squares just before and after the played word. Indexing element 0
      // requires at least one entry.
      SwitchBoardRepresentation(playedData);

      // Find cross checks for all played tiles
      FindCrossCheck(playedData[0].Column, playedData[0].Row, ref prefix, ref suffix);


      // Starting from Regular, a horizontal play is Inverted at this point and switches back,
      // while a vertical play has already gone Inverted and back; both paths end Regular with
      // playedData in its original coordinates.
      if (_boardRepresentation == BoardRepresentation.Inverted)
      {
        SwitchBoardRepresentation(playedData);
      }
    }

    //---------------------------------------
    public void RegenerateAllCrossCheckOnBoard()
    {
      // One pair of buffers is reused for every run; FindPrefix and FindSuffix reset them to '#'
      // before filling.
      char[] prefix = new char[BoardDefines.kBoardDimension];
      char[] suffix = new char[BoardDefines.kBoardDimension];
      int posRow, posColumn;
      // Two passes, one per orientation; the switch at the end of each pass leaves the board in
      // its starting orientation after the second.
      for(int i = 0 ; i < 2 ; i++)
      {
        for (posColumn = 0; posColumn < BoardDefines.kBoardDimension; posColumn++)
        {
          for (posRow = 0; posRow < BoardDefines.kBoardDimension; posRow++)
          {
            if (HasTileAt(new Point(posColumn, posRow)))
            {
              // Only the top tile of each vertical run (row 0, or an empty square above) triggers
              // a scan, so each run is processed once and FindCrossCheck walks the rest of it.
              if ((ElementsUtils.IsBoardPositionValid(posColumn, posRow - 1) && !HasTileAt(new Point(posColumn, posRow - 1))) || posRow == 0) 
              {
                // Find cross checks for all played tiles
                FindCrossCheck(posColumn, posRow, ref prefix, ref suffix);
              }
            }
          }
        }
        SwitchBoardRepresentation(null);
      }
    }

    //---------------------------------------
    //Dedicated functions.
    //---------------------------------------
    //---------------------------------------
    private void InitCrossChecks()
    {
      _crossCheck = new int[2, BoardDefines.kBoardDimension, BoardDefines.kBoardDimension];

      // E.g. 26 letters give (1 << 26) - 1, the 26 low bits set, so every letter is allowed until
      // a scan clears bits.
      int allTrue = (1 << LetterDefines.GetLetterCount(_language)) - 1; // N first bit to true, using mask to turn bits to false until we have a valid check
      for(int row = 0; row < BoardDefines.kBoardDimension; ++row)
      {
        for(int col = 0 ; col < BoardDefines.kBoardDimension ; ++col)
        {
          _crossCheck[(int)BoardRepresentation.Regular, row, col] = allTrue;
          _crossCheck[(int)BoardRepresentation.Inverted, row, col] = allTrue;
        }
      }
    }
    //---------------------------------------
    private void FindCrossCheck(int columnIdx, int rowIdx, ref char[] prefix, ref char[] suffix)
    {
      // The empty square just above the vertical run holding this tile. A return value of (-1,-1)
      // means there is none.
      Point emptySquarePoint = FindEmptySquareForUpX(columnIdx, rowIdx);
      int emptySquareColIdx = emptySquarePoint.X;
      int emptySquareRowIdx = emptySquarePoint.Y;

      // An invalid return point skips the computation.
      if (ElementsUtils.IsBoardPositionValid(emptySquareColIdx, emptySquareRowIdx))
      {
        // For the square above, the suffix is the run holding this tile and the prefix is any run
        // further up, so a letter there must join both into one word.
        FindSuffix(emptySquareColIdx, emptySquareRowIdx, ref suffix);
        FindPrefix(emptySquareColIdx, emptySquareRowIdx, ref prefix);

        ComputeCrossCheck(prefix, suffix, emptySquareColIdx, emptySquareRowIdx);
      }

      // Then Find down CC
      emptySquarePoint = FindEmptySquareForDownX(columnIdx, rowIdx);
      emptySquareColIdx = emptySquarePoint.X;
      emptySquareRowIdx = emptySquarePoint.Y;

      if (ElementsUtils.IsBoardPositionValid(emptySquareColIdx, emptySquareRowIdx))
      {
        // For the square below, the prefix is this run and the suffix is any run further down.
        FindSuffix(emptySquareColIdx, emptySquareRowIdx, ref suffix);
        FindPrefix(emptySquareColIdx, emptySquareRowIdx, ref prefix);

        ComputeCrossCheck(prefix, suffix, emptySquareColIdx, emptySquareRowIdx);
      }
    }
    //---------------------------------------
    private void FindSuffix(int crossCheckColumnIdx, int crossCheckRowIdx, ref char[] suffix)
    {
      // Resetting to '#' terminators keeps a shorter run from leaving stale letters from the
      // previous call.
      for (int i = 0; i < BoardDefines.kBoardDimension; ++i)
      {
        suffix[i] = '#';
      }

      int suffixIdx = 0;
      Tile tile;
      suffixIdx = 0;
      // Collects letter indices of the tiles directly below, top to bottom, until an empty square
      // or the board edge; values are stored as small integers in chars, not as printable letters.
      while ((crossCheckRowIdx + 1 < BoardDefines.kBoardDimension) && (tile = GetTile(new Point(crossCheckColumnIdx, crossCheckRowIdx + 1))) != null)
      {
        suffix[suffixIdx] = (char)LetterDefines.GetLetterIndex(tile.Letter);
        crossCheckRowIdx++;
        suffixIdx++;
      }
    }
    //---------------------------------------
    private void FindPrefix(int crossCheckColumnIdx, int crossCheckRowIdx, ref char[] prefix)
    {
      for (int i = 0; i < BoardDefines.kBoardDimension; ++i)
      {
        prefix[i] = '#';
      }

      int nbrLetterAbove = 0;
      int tempCrossCheckRowIdx = crossCheckRowIdx;
      // Walks up to count the tiles directly above; tempCrossCheckRowIdx ends on the top tile of
      // that run.
      for (; ElementsUtils.IsBoardPositionValid(crossCheckColumnIdx, tempCrossCheckRowIdx - 1) && GetTile(new Point(crossCheckColumnIdx, tempCrossCheckRowIdx - 1)) != null; tempCrossCheckRowIdx--)
      {
        nbrLetterAbove++;
      }

      // Copies that run top to bottom so the prefix reads in order; e.g. a square on row 5 with
      // tiles on rows 3 and 4 gives count 2 and copies rows 3 then 4.
      for (int i = 0; i < nbrLetterAbove && ElementsUtils.IsBoardPositionValid(crossCheckColumnIdx, tempCrossCheckRowIdx); ++tempCrossCheckRowIdx, ++i)
      {
        prefix[i] = (char)LetterDefines.GetLetterIndex(GetTile(new Point(crossCheckColumnIdx, tempCrossCheckRowIdx)).Letter);
      }
    }
    //---------------------------------------
    private Point FindEmptySquareForUpX(int columnIdx, int rowIdx)
    {
      Point point = new Point(-1, -1);

      // Moves to the top tile of the run containing the starting square.
      for (; ElementsUtils.IsBoardPositionValid(columnIdx, rowIdx - 1) && rowIdx > 0 && GetTile(new Point(columnIdx, rowIdx - 1)) != null; rowIdx--)
      {
        // Nothing to do - Move the cursor up
      }

      // A run reaching row 0 has no square above, so (-1,-1) is returned; otherwise the square
      // just above is empty because the walk stopped there. E.g. starting on row 4 with a tile on
      // row 3 and none on row 2 returns row 2.
      if (rowIdx != 0)
      {
        rowIdx--;

        point.X = columnIdx;
        point.Y = rowIdx;
      }
      return point;
    }
    //---------------------------------------
    private Point FindEmptySquareForDownX(int columnIdx, int rowIdx)
    {
      Point point = new Point(-1, -1);

      // Moves to the bottom tile of the run; the position check stops it at the last row.
      for (; ElementsUtils.IsBoardPositionValid(columnIdx, rowIdx + 1) && GetTile(new Point(columnIdx, rowIdx + 1)) != null; rowIdx++)
      {
        // Nothing to do - Move the cursor down
      }

      // A run that ends on the last row has no empty square below it, so the invalid point is
      // returned.
      if (rowIdx < BoardDefines.kBoardDimension - 1)
      {
        rowIdx++;

        point.X = columnIdx;
        point.Y = rowIdx;
      }
      return point;
    }
    //---------------------------------------
    private void ComputeCrossCheck(char[] prefix, char[] suffix, int xCheckColumn, int xCheckRow)
    {
      // The extra slot holds the '#' terminator: the target square is empty, so prefix, letter and
      // suffix together fit within one column, and ConcatenateWords writes '#' after them.
      int bufferSize = BoardDefines.kBoardDimension + 1;
      char[] word = new char[bufferSize];
      char[] tempPrefix = new char[bufferSize];
      int[] wordValue = new int[bufferSize];

      for (int i = 0; i < bufferSize; ++i)
      {
        word[i] = '#';
        tempPrefix[i] = '#';
      }

      // The dictionary comes from the engine singleton, so the engine must be set up before cross
      // checks are computed.
      Dictionary.Dictionary dictionary = Singleton<EngineAPI>.Instance.Dictionary;

      int nbrLetter = LetterDefines.GetLetterCount(_language);
      // Each letter index is tried in turn; e.g. prefix C, letter A and suffix T form CAT, and A's
      // bit follows whether that word is found.
      for (int letter = 0; letter < nbrLetter; ++letter)
      {
        ConcatenateWords(prefix, letter, ref tempPrefix, bufferSize);
        ConcatenateWords(tempPrefix, suffix, ref word, bufferSize);

        int wordIdx = 0;
        while (wordIdx < word.Length)
        {
          // The dictionary takes ints, so each char, '#' terminators included, is widened into the
          // int buffer.
          wordValue[wordIdx] = word[wordIdx];
          wordIdx++;
        }
        while (wordIdx < wordValue.Length)
        {
          wordValue[wordIdx] = (int)'#';
          wordIdx++;
        }
        // The common dictionary decides the bit first, clearing it on a miss; the exotic
        // dictionary can only set it again, so a letter stays allowed if either dictionary has the
        // word.
        bool isTrue = dictionary.CommonDict.IsWordInDict_Letters(wordValue);
        SetCrossCheckAtSquare(letter, isTrue, xCheckColumn, xCheckRow);

        isTrue = dictionary.ExoticDict.IsWordInDict_Letters(wordValue);
        if(isTrue)
        {
          SetCrossCheckAtSquare(letter, isTrue, xCheckColumn, xCheckRow);
        }
      }
    }
    //---------------------------------------
    private void SetCrossCheckAtSquare(int letter, bool crossCheckValue, int columnIdx, int rowIdx)
    {
      int setBitTrue = 1 << letter;
      int setBitFalse = ~setBitTrue;

      // Reads and writes the layer of the current orientation, so the board must be switched the
      // same way when the value is later read.
      int currentValue = _crossCheck[(int)_boardRepresentation, columnIdx, rowIdx];
      // First, set the cross check bit to false
      currentValue &= setBitFalse;
      // Then, if the letter works, set it back to true
      if (crossCheckValue)
      {
        currentValue |= setBitTrue;
      }
      _crossCheck[(int)_boardRepresentation, columnIdx, rowIdx] = currentValue;
    }
    //---------------------------------------
    private static void ConcatenateWords(char[] leftWord, char[] rightWord, ref char[] resultingWord, int bufferSize)
    {
      int resultIdx = 0;
      // Lengths count up to the first '#', so both inputs need a terminator; the result needs room
      // for both lengths plus the '#' written at the end.
      int leftWordLength = GetWordLength(leftWord);
      int rightWordLength = GetWordLength(rightWord);
      for (int leftWordIdx = 0; leftWordIdx < leftWordLength; ++leftWordIdx)
      {
        resultingWord[resultIdx] = leftWord[leftWordIdx];
        ++resultIdx;
      }

      for (int rightWordIdx = 0; rightWordIdx < rightWordLength; ++rightWordIdx)
      {
        resultingWord[resultIdx] = rightWord[rightWordIdx];
        ++resultIdx;
      }
      resultingWord[resultIdx] = '#';
    }
    //---------------------------------------
    private static void ConcatenateWords(char[] leftWord, int rightLetter, ref char[] resultingWord, int bufferSize)
    {
      char[] rightWord = new char[BoardDefines.kBoardDimension];
      // Wraps a single letter index as a one-letter '#'-terminated word so the array overload can
      // join it.
      rightWord[0] = (char)rightLetter;
      for (int i = 1; i < BoardDefines.kBoardDimension; ++i)
      {
        rightWord[i] = '#';
      }
      ConcatenateWords(leftWord, rightWord, ref resultingWord, bufferSize);
    }

    //---------------------------------------
    private static int GetWordLength(char[] word)
    {
      int nbrLetter = 0;
      // An array with no '#' runs past its end and throws IndexOutOfRangeException.
      while (word[nbrLetter] != '#')
      {
        nbrLetter++;
      }
      return nbrLetter;
    }
  }
}
