/*
 * Keeps the on-screen board in step with the linked Elements.Board model and with tiles the player
 * drags onto it. Tiles live in two stores: a column-by-row array holding at most one committed
 * tile per cell, and a list of temporary tiles (ghosts among them) looked up by their Position.
 * Every placement ends in OnTileAddCell and every removal in OnTileRemoveCell, which update those
 * stores, post engine signals and, outside a bulk UpdateBoard pass, rebuild the score badges kept
 * per grid cell in _scoreBadges. When an automatic placement lands on an occupied cell, the nested
 * TileSegment ranks the eight neighbouring cells by where the drop point falls inside the cell,
 * and the first free one is used. Zoom and drag events are forwarded to the BoardScaler component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Widgets
{
  public class Board : TileGrid, ILoggable
  {
    private const bool TRY_DROP_TO_CLOSEST_CELLS = true;

    /// <summary>
    /// True only while UpdateBoard runs, so the per-tile add and remove callbacks skip UpdateScore
    /// and the scores are rebuilt once at the end of the pass.
    /// </summary>
    private bool _updating;
    /// <summary>
    /// Linked board model; most queries below return empty, zero or false while it is null, even if
    /// tiles are still in the arrays.
    /// </summary>
    private Elements.Board _board;

    /// <summary>
    /// Indexed [column, row] and holds only non-temporary tiles; SetTile returns any tile it
    /// replaces to the pool.
    /// </summary>
    private Tile[,] _tiles = new Tile[IBoard.BOARD_COLUMN_COUNT, IBoard.BOARD_ROW_COUNT];

    /// <summary>
    /// Per-cell integer set by callers; ResetOverrides fills it with -1, and before that every cell
    /// reads 0 from the array allocation.
    /// </summary>
    private int[,] _specialTiles = new int[IBoard.BOARD_COLUMN_COUNT, IBoard.BOARD_ROW_COUNT];

    /// <summary>
    /// Several temporary tiles may share a cell, which is why GetTilesAt returns a list.
    /// </summary>
    private List<Tile> _temporaryTiles = new List<Tile>();
    /// <summary>
    /// GetScoreBadgeAt finds a badge by GridPostion before creating one, so there is at most one
    /// badge per cell.
    /// </summary>
    private List<TileScoreBadge> _scoreBadges = new List<TileScoreBadge>();

    private BoardScaler _boardScaler;

    /// <summary>
    /// Setting the link rebuilds every tile from the model through UpdateBoard, then marks the
    /// painter dirty; setting null clears all committed tiles.
    /// </summary>
    public Elements.Board BoardLink
    {
      set
      {
        _board = value;
        UpdateBoard();

        RequestPainterUpdate();
      }
      get
      {
        return _board;
      }
    }

    /// <summary>
    /// Fetched from the same GameObject on first use and cached; the zoom and drag code below uses
    /// it without a null check.
    /// </summary>
    public BoardScaler BoardScaler
    {
      get
      {
        if (_boardScaler == null)
        {
          _boardScaler = GetComponent<BoardScaler>();
        }
        return _boardScaler;
      }
    }

    /// <summary>
    /// Fixes the grid to the board's column and row counts and turns on vertical inversion, which
    /// TileGrid position maths, the drop-neighbour search and the zoom target below all take into
    /// account.
    /// </summary>
    protected override void Awake()
    {
      base.Awake();

      GridSize = new Utils.Point(IBoard.BOARD_COLUMN_COUNT, IBoard.BOARD_ROW_COUNT);
      InvertVerticaly = true;
    }

    /// <summary>
    /// Out-of-range positions give false rather than throwing; only the committed array is checked.
    /// </summary>
    protected bool HasTile(Utils.Point gridPosition)
    {
      if (IsValidCellIndex(gridPosition))
      {
        return _tiles[gridPosition.X, gridPosition.Y] != null;
      }
      return false;
    }

    /// <summary>
    /// Linear search of the temporary list by tile Position, guarded by the same range check as
    /// HasTile.
    /// </summary>
    protected bool HasTempTile(Utils.Point gridPosition)
    {
      if (IsValidCellIndex(gridPosition))
      {
        return _temporaryTiles.Find(
          (tile => { return tile.Position == gridPosition; })) != null;
      }
      return false;
    }

    /// <summary>
    /// No range check here; callers pass valid cells. Passing null pools the current tile and
    /// empties the cell, which is how ClearBoard and UpdateBoard remove tiles.
    /// </summary>
    private void SetTile(Utils.Point gridPosition, Tile tile)
    {
      var oldTile = _tiles[gridPosition.X, gridPosition.Y];
      if (oldTile != null)
      {
        ViewManager.GameObjectsManager.ReturnGameObjectToPool(oldTile.gameObject);
      }

      _tiles[gridPosition.X, gridPosition.Y] = tile;
    }

    /// <summary>
    /// Non-Auto placements and Auto placements onto a free cell go straight to the base class. An
    /// Auto placement onto an occupied or temporary-tile cell is instead parented to the board and
    /// sent to the nearest free neighbour; if no neighbour is free it stays parented at the drop
    /// position but is never registered in a cell.
    /// </summary>
    public override void OnTileAdd(Tile tile, Vector2 position, TilePlacementType type)
    {
      var tilePosition = CalculateGridPosition(position);
      if (type != TilePlacementType.Auto || CanDropCell(tilePosition))
      {
        base.OnTileAdd(tile, position, type);
      }
      else
      {
        // The tile is attached, positioned and scaled before a cell is chosen, so it still shows
        // where it was dropped when the neighbour search finds nothing.
        tile.Location = this;
        tile.DropTo(gameObject, TransformPosition(tile, position));
        tile.SetScale(GetLocalScale(tile));

        // Utils.Point.Empty is the search's "no free neighbour" result.
        Utils.Point bestCellPosition = FindBestTileLocationToDrop(position);
        if (bestCellPosition != Utils.Point.Empty)
        {
          OnTileAddCell(tile, bestCellPosition, type);
        }
      }
    }

    /// <summary>
    /// Turns the drop position into an offset inside its own cell, then tries the eight neighbours
    /// in the order TileSegment ranks them and returns the first droppable one.
    /// </summary>
    private Utils.Point FindBestTileLocationToDrop(
      Vector2 position)
    {
      var tilePosition = CalculateGridPosition(position);

      var rect = (transform as RectTransform).rect;
      Vector2 normalized = Rect.PointToNormalized(rect, position);

      // Scales the normalized position to cell units and subtracts the cell's index counted in the
      // same direction as normalized space, leaving the 0..1 offset within the cell. With 10
      // columns, a normalized x of 0.47 gives 4.7; for column 4 without horizontal inversion the
      // offset is 0.7, and with inversion the subtracted index is 10 - 5 - 1 = 4 for column 5,
      // again giving 0.7.
      normalized.x = normalized.x * GridSize.X - (
        InvertHorizontaly
          ? GridSize.X - tilePosition.X - 1
          : tilePosition.X);
      normalized.y = normalized.y * GridSize.Y - (
        InvertVerticaly
          ? GridSize.Y - tilePosition.Y - 1
          : tilePosition.Y);

      var tileSegment = new TileSegment(normalized);
      var traverseDirections = tileSegment.GetTraverseDirections();
      for (int i = 0; i < traverseDirections.Count; i++)
      {
        TileSegment.Direction direction = traverseDirections[i];
        var directionOffset =
          tileSegment.DirectionToPoint(direction, InvertHorizontaly, InvertVerticaly);
        var proposedPosition = new Utils.Point(
          tilePosition.X + directionOffset.X,
          tilePosition.Y + directionOffset.Y);
        if (CanDropCell(proposedPosition))
        {
          return proposedPosition;
        }
      }
      return Utils.Point.Empty;
    }

    /// <summary>
    /// Checks the eight surrounding cells; neighbours outside the grid fail CanDropCell and are
    /// skipped.
    /// </summary>
    private bool HasEmptyTilesNextToCell(Utils.Point cellPosition)
    {
      for (int x = -1; x <= 1; x++)
      {
        for (int y = -1; y <= 1; y++)
        {
          if (x == 0 && y == 0)
          {
            continue;
          }
          var nextCellPosition =
            new Utils.Point(cellPosition.X + x, cellPosition.Y + y);
          if (CanDropCell(nextCellPosition))
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// A cell accepts a drop only if it is on the grid and holds neither a committed nor a
    /// temporary tile.
    /// </summary>
    protected override bool CanDropCell(Utils.Point gridPosition)
    {
      return IsValidCellIndex(gridPosition)
        &&
        !HasTile(gridPosition)
        &&
        !HasTempTile(gridPosition);
    }

    /// <summary>
    /// An occupied cell still counts as a valid target when any of its eight neighbours is free,
    /// matching the neighbour fallback in OnTileAdd.
    /// </summary>
    protected override bool CanDrop(Tile tile, Vector2 position)
    {
      var tilePosition = CalculateGridPosition(position);
      bool canDropCell = CanDropCell(tilePosition) ||
        HasEmptyTilesNextToCell(tilePosition);
      return canDropCell;
    }

    /// <summary>
    /// After the base placement, a valid cell gets the tile recorded in the temporary list or the
    /// array, its state and background set, a BoardChanged signal posted and, for manual
    /// placements, the joker prompt, sound and possible zoom. Scores are rebuilt only for non-Auto
    /// placements of ghost or committed tiles when no UpdateBoard pass is running.
    /// </summary>
    protected override void OnTileAddCell(Tile tile, Utils.Point gridPosition, TilePlacementType type)
    {
      base.OnTileAddCell(tile, gridPosition, type);

      if (IsValidCellIndex(gridPosition))
      {
        if (type != TilePlacementType.Auto)
        {
          tile.PlaceOnBoard();
        }

        // IsTemporary decides the store; temporary tiles never go through SetTile, so they never
        // displace or pool a committed tile.
        if (tile.IsTemporary)
        {
          _temporaryTiles.Add(tile);
        }
        else
        {
          SetTile(gridPosition, tile);
        }

        if (tile.IsGhost)
        {
          tile.IsTranslucent = true;
        }

        // Only tiles arriving in the Moving or Invalid state become just-played; tiles placed with
        // another state, such as the one PlaceTemporaryTile sets, keep it. Automatic placements
        // get the standard background, user placements the lighter one.
        if (tile.TileState == TileState.Moving ||
            tile.TileState == TileState.Invalid)
        {
          tile.TileState = TileState.OnBoardJustPlayed;
          tile.BackgroundType =
            type == TilePlacementType.Auto
              ? TileBackgroundType.Standard
              : TileBackgroundType.Lighter;
        }

        // Runs after the state block, so a teacher tile's background wins over the one just
        // chosen.
        if (tile.IsTeacher)
        {
          tile.BackgroundType = TileBackgroundType.Teacher;
        }

        if (type == TilePlacementType.Manual)
        {
          tile.AskJokerLetter(false);
        }

        // The zoom target is the cell's fraction across the grid with the row flipped for the
        // inverted vertical axis: cell (0, 0) zooms to (0, 1) and the last column and row to (1,
        // 0).
        if (type == TilePlacementType.Manual &&
            BoardScaler.CanBeScaled &&
            !BoardScaler.Scaled &&
            Singleton<DisplayManager>.Instance.IsItPortraitOnlyDevice)
        {
          BoardScaler.ZoomTo(new Vector2(
            gridPosition.X / ((float)GridSize.X - 1),
            1 - gridPosition.Y / ((float)GridSize.Y - 1)));
        }
        if (type == TilePlacementType.Manual)
        {
          Singleton<Audio.AudioSignals>.Instance.TileToBoard.Send();
        }

        Engine.EngineSignals engineSignals = Singleton<Engine.EngineSignals>.Instance;
        // The signal is posted only when the signal singleton exists and a board model is linked.
        if (engineSignals != null && _board != null)
        {
          engineSignals.BoardChanged.Post();
        }

        if (!_updating)
        {
          if (tile.IsGhost || !tile.IsTemporary)
          {
            if (type != TilePlacementType.Auto)
            {
              UpdateScore();
            }
          }
        }
      }
    }

    /// <summary>
    /// Clears the cell's array slot and drops the tile from the temporary list; the tile itself is
    /// not pooled here.
    /// </summary>
    protected override void OnTileRemoveCell(Tile tile, Utils.Point gridPosition)
    {
      base.OnTileRemoveCell(tile, gridPosition);

      if (IsValidCellIndex(gridPosition))
      {
        _tiles[gridPosition.X, gridPosition.Y] = null;
        _temporaryTiles.Remove(tile);

        // Only tiles with a model link are reset to a moving, standard, opaque look and reported
        // as moved off the board.
        if (tile.TileLink != null)
        {
          tile.TileState = TileState.Moving;
          tile.BackgroundType = TileBackgroundType.Standard;
          tile.IsTranslucent = false;

          Engine.EngineSignals engineSignals = Singleton<Engine.EngineSignals>.Instance;
          if (engineSignals != null && _board != null)
          {
            engineSignals.TileMovedFromBoard.Post(tile);
            engineSignals.BoardChanged.Post();
          }
        }

        // Unlike adding, every removal outside an UpdateBoard pass rebuilds the scores, whatever
        // the tile type.
        if (!_updating)
        {
          UpdateScore();
        }
      }
    }

    /// <summary>
    /// Returns the temporary tiles at the position followed by the committed tile, if any; FindAll
    /// builds a new list, so adding to it leaves _temporaryTiles unchanged. The position is not
    /// range-checked.
    /// </summary>
    public override List<Tile> GetTilesAt(Utils.Point position)
    {
      List<Tile> tiles = _temporaryTiles.FindAll(
        (t => { return t.Position == position; }));
      Tile boardTile = _tiles[position.X, position.Y];
      if (boardTile != null)
      {
        tiles.Add(boardTile);
      }
      return tiles;
    }

    /// <summary>
    /// Goes through OnTileAdd at the cell's snap position so Auto placements onto an occupied cell
    /// still get the neighbour fallback.
    /// </summary>
    private void AddTile(Tile tile, Utils.Point gridPosition, bool manual = false)
    {
      OnTileAdd(tile,
        CalculateSnapPosition(gridPosition, Vector2.zero),
        manual ? TilePlacementType.Manual : TilePlacementType.Auto);
    }

    /// <summary>
    /// Pools and empties every committed cell; temporary tiles are left alone, and UpdateBoard
    /// clears them separately.
    /// </summary>
    public void ClearBoard()
    {
      for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
      {
        for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
        {
          Tile tile = _tiles[x, y];
          if (tile != null)
          {
            SetTile(new Utils.Point(x, y), null);
          }
        }
      }
    }

    /// <summary>
    /// Empty when no board is linked; otherwise just-played or ghost committed tiles in row-major
    /// order, followed by every non-null temporary tile.
    /// </summary>
    public IList<Tile> GetTempAndJustPlayedTiles()
    {
      List<Tile> list = new List<Tile>();
      if (_board == null)
      {
        return list;
      }

      for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
      {
        for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
        {
          Tile tile = _tiles[x, y];
          if (tile != null)
          {
            if (tile.IsJustPlayed || tile.IsGhost)
            {
              list.Add(tile);
            }
          }
        }
      }

      if (_temporaryTiles != null && !_temporaryTiles.Empty())
      {
        foreach (Tile t in _temporaryTiles)
        {
          if (t == null)
          {
            continue;
          }
          list.Add(t);
        }
      }
      return list;
    }

    /// <summary>
    /// Pools each temporary tile's GameObject, then empties the list.
    /// </summary>
    public void ClearTemporaryTiles()
    {
      if (_temporaryTiles != null && !_temporaryTiles.Empty())
      {
        foreach (Tile t in _temporaryTiles)
        {
          if (t == null)
          {
            continue;
          }
          ViewManager.GameObjectsManager.ReturnGameObjectToPool(t.gameObject);
        }
        _temporaryTiles.Clear();
      }
    }

    /// <summary>
    /// Walks every cell and makes the committed array match the model: a changed cell relinks the
    /// existing view, an emptied cell pools it, and a newly filled cell gets a fresh tile through
    /// AddTile. Every remaining committed tile is then marked as a past move, non-interactive and
    /// redrawn, temporary tiles are cleared, and scores are rebuilt once after _updating is reset.
    /// </summary>
    public void UpdateBoard()
    {
      _updating = true;
      if (_board != null)
      {
        for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
        {
          for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
          {
            Tile t = _tiles[x, y];
            // Model tiles are compared by reference, so a cell whose view already links the same
            // object is left as is.
            Elements.Tile currentTile = t == null ? null : t.TileLink;
            Elements.Tile boardTile = _board.GetTile(
              new Utils.Point(x, y));
            if (currentTile != boardTile)
            {
              if (t != null)
              {
                if (boardTile != null)
                {
                  t.TileLink = boardTile;
                }
                else
                {
                  SetTile(new Utils.Point(x, y), null);
                }
              }
              else if (boardTile != null)
              {
                // CreateTile can give null, in which case the cell stays empty for this pass.
                t = Tile.CreateTile();
                if (t != null)
                {
                  t.TileLink = boardTile;
                  AddTile(t, new Utils.Point(x, y));
                }
              }
            }
            // Also runs for cells that already matched, so after a pass no committed tile remains
            // in the just-played state.
            if (t != null)
            {
              t.TileState = TileState.OnBoardPastMove;
              t.BackgroundType = TileBackgroundType.Standard;
              t.Interactable = false;
              t.UpdateTile();
            }
          }
        }
      }
      else
      {
        ClearBoard();
      }
      ClearTemporaryTiles();
      _updating = false;

      UpdateScore();
    }

    /// <summary>
    /// Does nothing while no board model is linked.
    /// </summary>
    public void UnfocusTiles()
    {
      if (_board != null)
      {
        for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
        {
          for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
          {
            Tile tile = _tiles[x, y];
            if (tile != null)
            {
              tile.UnfocusTile();
            }
          }
        }
      }
    }

    /// <summary>
    /// Places a tile from the current player's rack, found by the play's tile id, at the play's
    /// column and row. If the rack has no such tile, nothing is added.
    /// </summary>
    public void PlaceTileOnBoard(Elements.PlayData playData)
    {
      Tile tile = Tile.CreateTile();
      Elements.Tile tileElement =
        (Elements.Tile)Singleton<Engine.EngineAPI>.Instance.CurrentPlayer.
          RackAsProxy.GetTileProxy(playData.TileId);
      if (tileElement == null)
      {
        return;
      }
      tile.TileLink = tileElement;
      if (tileElement.IsJoker)
      {
        tileElement.Letter = playData.Letter;
      }
      // Goes through AddTile as an Auto placement, so OnTileAddCell picks the standard background;
      // the next line then switches it to lighter.
      AddTile(tile,
        new Utils.Point(playData.Column, playData.Row));
      tile.BackgroundType = TileBackgroundType.Lighter;
    }

    /// <summary>
    /// Builds a new model tile from the play data instead of taking one from a rack. Jokers are
    /// worth 0 points; other letters are scored for the match language. Which store the tile ends
    /// up in follows tile.IsTemporary as read in OnTileAddCell.
    /// </summary>
    public Tile PlaceTemporaryTile(Elements.PlayData playData, LangID matchLanguage, TileState tileState = TileState.OnBoardPastMove)
    {
      Tile tile = Tile.CreateTile();
      int tilePoints = playData.IsJoker
        ? 0
        : Utils.LetterDefines.GetPointsFromLetter(playData.Letter, matchLanguage);
      var tileElement = new Elements.Tile(playData.TileId, playData.Letter, tilePoints);
      tile.TileLink = tileElement;
      if (tileElement.IsJoker)
      {
        tileElement.Letter = playData.Letter;
      }
      // Set before placement so OnTileAddCell keeps this state unless the caller passed Moving or
      // Invalid.
      tile.TileState = tileState;
      tile.Interactable = false;
      AddTile(tile, new Utils.Point(playData.Column, playData.Row));
      return tile;
    }

    /// <summary>
    /// Shows or hides committed tiles whose id and letter both match a play in the move; a null
    /// move does nothing.
    /// </summary>
    public void ShowWordFromMove(Engine.Move move, bool show = true)
    {
      if (move != null)
        for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
        {
          for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
          {
            Tile tile = _tiles[x, y];
            if (tile != null)
            {
              if (IsTileInMove(tile, move))
                tile.gameObject.SetActive(show);
            }
          }
        }
    }

    /// <summary>
    /// Matches on id and letter together and reads TileLink on every committed tile, so each must
    /// have a link.
    /// </summary>
    public void ShowTile(Elements.PlayData playData, bool show)
    {
      for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
      {
        for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
        {
          Tile tile = _tiles[x, y];
          if (tile != null)
          {
            if (tile.TileLink.Id == playData.TileId && tile.TileLink.Letter == playData.Letter)
              tile.gameObject.SetActive(show);
          }
        }
      }
    }

    private bool IsTileInMove(Tile tile, Engine.Move move)
    {
      foreach (Elements.PlayData tileData in move.PlayDataList)
      {
        if (tileData.TileId == tile.TileLink.Id && tileData.Letter == tile.TileLink.Letter)
          return true;
      }
      return false;
    }

    public void ShowJustPlayedWord(bool show)
    {
      for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
      {
        for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
        {
          Tile tile = _tiles[x, y];
          if (tile != null)
          {
            if (tile.IsJustPlayed)
              tile.gameObject.SetActive(show);
          }
        }
      }
    }

    /// <summary>
    /// foreach over a two-dimensional array visits every cell, nulls included, which the null check
    /// skips.
    /// </summary>
    public void LockJustPlayedWord(bool shouldLock)
    {
      foreach (Tile tile in _tiles)
      {
        if (tile != null && tile.IsJustPlayed)
        {
          tile.Interactable = !shouldLock;
        }
      }
    }

    public void SetTilesLock(bool locked)
    {
      for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
      {
        for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
        {
          Tile tile = _tiles[x, y];
          if (tile != null)
          {
            tile.Interactable = !locked;
          }
        }
      }
    }

    // returns true if the tiles and positions of 'word' are the same as the current state of the board
    public bool IsWordOnBoard(List<Elements.PlayData> word)
    {
      // An empty list returns true; only committed tiles are compared, and any empty cell or
      // mismatched id or letter returns false.
      foreach (Elements.PlayData tileData in word)
      {
        GameObject obj = GetTileAt(tileData.Column, tileData.Row);
        if (obj != null)
        {
          Tile tile = obj.GetComponent<Tile>();
          if (tile.TileLink.Id != tileData.TileId || tile.TileLink.Letter != tileData.Letter)
            return false;
        }
        else
          return false;
      }
      return true;
    }

    /// <summary>
    /// Collects the committed tiles in the just-played state as play data at their cells, in
    /// row-major order before sorting.
    /// </summary>
    public List<Elements.PlayData> GetPlayData()
    {
      var result = new List<Elements.PlayData>();
      if (_board != null)
      {
        for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
        {
          for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
          {
            Tile tile = _tiles[x, y];
            if (tile != null && tile.TileState == TileState.OnBoardJustPlayed)
            {
              Elements.Tile t = tile.TileLink;
              if (t != null)
              {
                result.Add(new Elements.PlayData(x, y,
                  t.Id, t.Letter));
              }
            }
          }
        }
      }
      // Any case, it will sort the play data.
      if (!result.Empty())
      {
        Elements.ElementsUtils.SortPlayDataVector(result, _board);
      }
      return result;
    }

    /// <summary>
    /// Collects play data for ghost tiles in the temporary list, using each tile's own Position.
    /// </summary>
    public List<Elements.PlayData> GetGhostPlayData()
    {
      var result = new List<Elements.PlayData>();
      foreach (Tile t in _temporaryTiles)
      {
        if (t != null && t.IsGhost)
        {
          Elements.Tile info = t.TileLink;
          if (info != null)
          {
            result.Add(new Elements.PlayData(t.Position.X, t.Position.Y,
              info.Id, info.Letter));
          }
        }
      }
      // Any case, it will sort the play data.
      if (!result.Empty())
      {
        Elements.ElementsUtils.SortPlayDataVector(result, _board);
      }
      return result;
    }

    /// <summary>
    /// While true, AreThereJustPlayedTiles and NumberOfJustPlayedTiles report no just-played tiles.
    /// </summary>
    public bool TilesRecallingInProgress
    {
      get;
      set;
    }

    /// <summary>
    /// True as soon as one linked just-played tile is found; false while no board is linked or a
    /// recall is in progress.
    /// </summary>
    public bool AreThereJustPlayedTiles()
    {
      if (_board == null || TilesRecallingInProgress)
      {
        return false;
      }
      for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
      {
        for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
        {
          Tile tile = _tiles[x, y];
          if (tile != null && tile.TileState == TileState.OnBoardJustPlayed)
          {
            Elements.Tile t = tile.TileLink;
            if (t != null)
            {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Counts the same tiles AreThereJustPlayedTiles looks for, with the same early zero.
    /// </summary>
    public int NumberOfJustPlayedTiles()
    {
      if (_board == null || TilesRecallingInProgress)
      {
        return 0;
      }
      int numTileJustPlayed = 0;
      for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
      {
        for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
        {
          Tile tile = _tiles[x, y];
          if (tile != null && tile.TileState == TileState.OnBoardJustPlayed)
          {
            Elements.Tile t = tile.TileLink;
            if (t != null)
            {
              ++numTileJustPlayed;
            }
          }
        }
      }
      return numTileJustPlayed;
    }

    /// <summary>
    /// Reports false while no board model is linked, even if the array still holds tiles.
    /// </summary>
    public bool HasTiles()
    {
      if (_board != null)
      {
        for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
        {
          for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
          {
            Tile tile = _tiles[x, y];
            if (tile != null)
            {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Reads IsGhost on each entry with no null check.
    /// </summary>
    public bool AreThereGhostTiles()
    {
      if (_board != null)
      {
        foreach (Tile tile in _temporaryTiles)
        {
          if (tile.IsGhost)
          {
            return true;
          }
        }
      }
      return false;
    }

    public void ResetScores()
    {
      for (int i = 0; i < _scoreBadges.Count; i++)
      {
        TileScoreBadge score = _scoreBadges[i];
        if (score != null)
          score.Remove();
      }
      _scoreBadges.Clear();
    }

    /// <summary>
    /// With a single badge everything is removed. Otherwise the badge holding the last score image
    /// is kept and all others removed; if that badge cannot be found, nothing is removed. Passing
    /// true makes GetLastScoreObject give up when no moves exist.
    /// </summary>
    public void ResetScoresExceptLast()
    {
      if (_scoreBadges.Count == 1)
      {
        ResetScores();
        return;
      }

      GameObject lastScoreObject = GetLastScoreObject(true);
      if (lastScoreObject == null)
        return;

      TileScoreBadge badge = lastScoreObject.GetComponentInParent<TileScoreBadge>();
      if (badge == null)
        return;

      // Iterates backward because entries are removed from the list inside the loop. With badges
      // [A, B, C] and B kept, C then A are removed, leaving [B].
      for (int i = _scoreBadges.Count - 1; i >= 0; i--)
      {
        TileScoreBadge score = _scoreBadges[i];
        if (score != null && score != badge)
        {
          _scoreBadges.Remove(score);
          score.Remove();
        }
      }
    }

    /// <summary>
    /// GetScoreBadgeAt creates a badge when none exists, so a just-played cell without one gets a
    /// new badge that is removed straight away.
    /// </summary>
    public void ResetJustPlayedScore()
    {
      List<Elements.PlayData> playData = GetPlayData();
      foreach (Elements.PlayData data in playData)
      {
        TileScoreBadge score = GetScoreBadgeAt(new Utils.Point(data.Column, data.Row));
        if (score != null)
        {
          _scoreBadges.Remove(score);
          score.Remove();
        }
      }
    }

    /// <summary>
    /// Finds the badge for the cell or creates one parented to the board, snapped and scaled to the
    /// cell, and registers it.
    /// </summary>
    private TileScoreBadge GetScoreBadgeAt(Utils.Point gridPosition)
    {
      TileScoreBadge result = _scoreBadges.Find(
        (score => { return score.GridPostion == gridPosition; }));
      if (result == null)
      {
        result = TileScoreBadge.Create();
        result.transform.SetParent(transform);
        result.RectTransform.localPosition =
          CalculateSnapPosition(gridPosition, Vector2.zero);
        result.RectTransform.localScale =
          GetLocalRectScale(
            result.RectTransform.rect.size);
        result.GridPostion = gridPosition;
        _scoreBadges.Add(result);
      }
      return result;
    }

    /// <summary>
    /// Puts the badge on the cell of the word's last letter; returns null when no board is linked
    /// or the word has no play data.
    /// </summary>
    public TileScoreBadge ShowScore(Elements.ScrabbleWord word, ScoreBadge.Style style, int score)
    {
      TileScoreBadge result = null;
      var playData = word.PlayData;
      if (_board != null && !playData.Empty())
      {
        Elements.IPlayDataProxy proxy = playData.Last();
        result = GetScoreBadgeAt(new Utils.Point(proxy.Column, proxy.Row));
        result.SetScore(score, ScoreBadge.StyleToColor(style));
      }
      return result;
    }

    /// <summary>
    /// Scores the play through the engine and badges only the first word the engine reports for it;
    /// a score of Int32.MaxValue shows nothing.
    /// </summary>
    private void ShowScore(List<Elements.PlayData> playData, ScoreBadge.Style style)
    {
      Engine.EngineAPI engine = Singleton<Engine.EngineAPI>.Instance;
      if (_board != null
        && engine != null
        && !playData.Empty())
      {
        int score = engine.CalculatePoints(
          Engine.MoveType.play, playData, null);
        if (score != Int32.MaxValue)
        {
          var words = new List<Elements.ScrabbleWord>();
          engine.GetCurrentMoveWords(words, playData);
          if (!words.Empty())
          {
            ShowScore(words.First(), style, score);
          }
        }
      }
    }

    /// <summary>
    /// Cells come straight from the play data with no range check.
    /// </summary>
    private void SetWordBackgroundType(IList<Elements.PlayData> playData, TileBackgroundType type)
    {
      foreach (Elements.PlayData data in playData)
      {
        Tile tile = _tiles[data.Column, data.Row];
        if (tile != null)
        {
          tile.BackgroundType = type;
        }
      }
    }

    /// <summary>
    /// Scans from the newest move backward, skipping null entries and nudges; returns null when
    /// only those remain.
    /// </summary>
    private Engine.Move GetLastNonNudgeMove(Engine.Match match)
    {
      List<Engine.Move> moves = match.Moves;
      for (int i = moves.Count - 1; i >= 0; i--)
      {
        Engine.Move move = moves[i];
        if (move != null && move.Type != Engine.MoveType.nudge)
        {
          return move;
        }
      }
      return null;
    }

    /// <summary>
    /// Removes all badges, then shows the opponent's badge and highlight for the last non-nudge
    /// play, then the player's badges for just-played and ghost tiles. Because GetScoreBadgeAt
    /// reuses a badge at the same cell, a player score there overwrites the opponent's number and
    /// colour.
    /// </summary>
    public void UpdateScore()
    {
      ResetScores();

      Engine.EngineAPI engine = Singleton<Engine.EngineAPI>.Instance;
      if (_board != null && engine != null && engine.Match != null)
      {
        Engine.Move lastNonNudgeMove = GetLastNonNudgeMove(engine.Match);
        if (lastNonNudgeMove != null &&
            lastNonNudgeMove.Type == Engine.MoveType.play &&
            lastNonNudgeMove.PlayedWordCount > 0)
        {
          ShowScore(lastNonNudgeMove.PlayedWord, ScoreBadge.Style.Opponent,
            lastNonNudgeMove.GetMoveScore());
          SetWordBackgroundType(lastNonNudgeMove.PlayDataList,
            TileBackgroundType.Highlighted);
        }

        ShowScore(GetPlayData(), ScoreBadge.Style.Player);
        ShowScore(GetGhostPlayData(), ScoreBadge.Style.Player);
      }
    }

    /// <summary>
    /// Committed tiles only, with no range check on column or row.
    /// </summary>
    public GameObject GetTileAt(int column, int row)
    {
      Tile tile = _tiles[column, row];
      if (tile != null)
      {
        return tile.gameObject;
      }
      return null;
    }

    /// <summary>
    /// Returns the first temporary tile at the cell, or null.
    /// </summary>
    public GameObject GetTemporaryTileAt(int column, int row)
    {
      Tile tile;
      tile = _temporaryTiles.Find(
        (t => { return t.Position.X == column && t.Position.Y == row; }));
      return tile == null ? null : tile.gameObject;
    }

    /// <summary>
    /// Returns the score image of the existing badge at the last letter of either the last move's
    /// word or, when there are no moves, the first word of the current just-played tiles. A last
    /// move that is not a play with words gives null; no badge is created here.
    /// </summary>
    public GameObject GetLastScoreObject(bool forResetScores = false)
    {
      Elements.ScrabbleWord word = null;

      Engine.EngineAPI engine = Singleton<Engine.EngineAPI>.Instance;
      if (engine == null || engine.Match == null)
      {
        if (this.IsLogEnabled())
        {
          this.Log("no engine api instance or no match");
        }
        return null;
      }

      List<Engine.Move> moves = engine.Match.Moves;
      if (!moves.Empty())
      {
        Engine.Move lastMove = Singleton<Engine.EngineAPI>.Instance.Match.Moves.Last();
        if (lastMove.Type == Engine.MoveType.play && lastMove.PlayedWordCount > 0)
          word = lastMove.PlayedWord;
      }
      else
      {
        if (forResetScores)
          return null;

        var playData = new List<Elements.ScrabbleWord>();
        engine.GetCurrentMoveWords(playData, GetPlayData());
        if (!playData.Empty())
          word = playData.First();
      }

      if (_board != null && word != null)
      {
        var playData = word.PlayData;
        if (!playData.Empty())
        {
          Elements.IPlayDataProxy proxy = playData.Last();
          Utils.Point gridPosition = new Utils.Point(proxy.Column, proxy.Row);
          TileScoreBadge score = _scoreBadges.Find(
            (s => { return s.GridPostion == gridPosition; }));
          if (score != null)
          {
            return score.ScoreImage.gameObject;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Finds the same word as GetLastScoreObject and returns the midpoint of the anchored positions
    /// of its first and last tiles, or zero when there is no engine, match, board or word. Both end
    /// cells are expected to hold committed tiles.
    /// </summary>
    public Vector2 GetLastWordCenter()
    {
      Elements.ScrabbleWord lastPlayedWord = null;
      Engine.EngineAPI engineAPI = Singleton<Engine.EngineAPI>.Instance;
      if (engineAPI == null || engineAPI.Match == null)
      {
        if (this.IsLogEnabled())
        {
          this.Log("no engine api instance or no match");
        }
        return Vector2.zero;
      }

      List<Engine.Move> moves = engineAPI.Match.Moves;
      if (!moves.Empty())
      {
        Engine.Move lastMove = Singleton<Engine.EngineAPI>.Instance.Match.Moves.Last();
        if (lastMove != null
          && lastMove.Type == Engine.MoveType.play
          && lastMove.PlayedWordCount > 0)
        {
          lastPlayedWord = lastMove.PlayedWord;
        }
      }
      else
      {
        var playData = new List<Elements.ScrabbleWord>();
        engineAPI.GetCurrentMoveWords(playData, GetPlayData());
        if (!playData.Empty())
        {
          lastPlayedWord = playData.First();
        }
      }

      if (_board != null && lastPlayedWord != null)
      {
        var playData = lastPlayedWord.PlayData;
        if (!playData.Empty())
        {
          Elements.IPlayDataProxy first = playData.First();
          Elements.IPlayDataProxy last = playData.Last();
          Utils.Point firstPos = new Utils.Point(first.Column, first.Row);
          Utils.Point lastPos = new Utils.Point(last.Column, last.Row);
          Vector2 posFirst = GetTileAt(firstPos.X, firstPos.Y).GetComponent<RectTransform>().anchoredPosition;
          Vector2 posLast = GetTileAt(lastPos.X, lastPos.Y).GetComponent<RectTransform>().anchoredPosition;
          // For a first tile at (0, 0) and a last tile at (200, 0), this gives (200 - 0) / 2 + (0,
          // 0) = (100, 0).
          Vector2 center = (posLast - posFirst) / 2 + posFirst;          
          return center;
        }
      }
      return Vector2.zero;
    }

    // Update BoardPainter style if changed onBoard.
    private void RequestPainterUpdate()
    {
      var painter = gameObject.GetComponent<BoardPainter>();
      if (painter != null)
      {
        painter.SetAllDirty();
      }
    }

    /// <summary>
    /// The callback runs immediately when not zoomed; otherwise it is handed to ZoomOut.
    /// </summary>
    public void ResetZoom(Action callback = null)
    {
      if (BoardScaler.Scaled)
      {
        BoardScaler.ZoomOut(callback);
      }
      else
      {
          if(callback != null)
            callback.Invoke();
      }
    }

    /// <summary>
    /// Converts a screen point to this rect's local space and then to 0..1 coordinates; if the
    /// conversion fails, the screen position comes back unchanged.
    /// </summary>
    public Vector2 GetNormalizedLocalPoint(Vector2 position)
    {
      Camera camera = this.GetCamera();
      Vector2 position2;
      if (rectTransform.ScreenPointToLocalPoint(position,
        out position2, camera))
      {
        return Rect.PointToNormalized(rectTransform.rect, position2);
      }
      return position;
    }

    /// <summary>
    /// Zoom requests are ignored unless the scaler is active; ZoomOut below follows the same rule.
    /// </summary>
    protected void ZoomIn(Vector2 position)
    {
      if (BoardScaler.IsActive())
      {
        BoardScaler.ZoomIn(position);
      }
    }

    protected void ZoomOut()
    {
      if (BoardScaler.IsActive())
      {
        BoardScaler.ZoomOut(null);
      }
    }

    /// <summary>
    /// Drag moves and leaves reach the scaler when it is active or hovering a tile; OnTileEnter
    /// below forwards only when active.
    /// </summary>
    public override void OnTileMove(Tile tile, PointerEventData data)
    {
      base.OnTileMove(tile, data);

      if (BoardScaler.IsActive() || BoardScaler.HoverTile)
      {
        BoardScaler.OnTileMove(tile, data);
      }
    }

    public override void OnTileLeave(Tile tile)
    {
      base.OnTileLeave(tile);

      if (BoardScaler.IsActive() || BoardScaler.HoverTile)
      {
        BoardScaler.OnTileLeave(tile);
      }
    }

    public override void OnTileEnter(Tile tile)
    {
      base.OnTileEnter(tile);

      if (BoardScaler.IsActive())
      {
        BoardScaler.OnTileEnter(tile);
      }
    }

    /// <summary>
    /// Looks only at committed tiles; temporary tiles do not count as in play.
    /// </summary>
    private bool NoTilesInPlay()
    {
      for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
      {
        for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
        {
          Tile tile = _tiles[x, y];
          if (tile != null)
          {
            if (tile.IsJustPlayed)
              return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Zooms back out once no just-played tile is left and the board is at full zoom.
    /// </summary>
    public override void OnTileNoReturn(Tile tile)
    {
      base.OnTileNoReturn(tile);

      if (NoTilesInPlay() && BoardScaler.AtFullZoom)
      {
        ZoomOut();
      }
    }

    /// <summary>
    /// Clears the painter's override style and sets every special-tile index to -1.
    /// </summary>
    public void ResetOverrides()
    {
      GetComponent<BoardPainter>().OverrideStyle = null;
      for (int y = 0; y < IBoard.BOARD_ROW_COUNT; y++)
      {
        for (int x = 0; x < IBoard.BOARD_COLUMN_COUNT; x++)
        {
          _specialTiles[x, y] = -1;
        }
      }
    }

    /// <summary>
    /// No range check; an off-grid point throws from the array access, as in GetSpecialTileIndex.
    /// </summary>
    public void SetSpecialTileIndex(Utils.Point gridCoord, int value)
    {
      _specialTiles[gridCoord.X, gridCoord.Y] = value;
    }

    public int GetSpecialTileIndex(Utils.Point gridCoord)
    {
      return _specialTiles[gridCoord.X, gridCoord.Y];
    }
    #region TileSegment

    /// <summary>
    /// Classifies a point inside a unit cell three ways: corner, side or central region, which edge
    /// it is nearest by the two diagonals, and which quadrant it is in. From these it ranks the
    /// eight neighbour directions into a traversal order.
    /// </summary>
    internal class TileSegment
    {
      public enum Direction
      { Top, Bottom, Left, Right, TopRight, TopLeft, BottomRight, BottomLeft };

      private enum QuaterDiagonal
      { Top, Bottom, Right, Left };

      private enum Quater
      { TopLeft, TopRight, BottomLeft, BottomRight };

      private enum SegmentType
      { Corner, Central, Side };

      private const float SQUARE_WIDTH = 1;

      private const float SQUARE_HEIGHT = 1;

      private const float SQUARE_CENTER = 0.5f;

      /// <summary>
      /// A point is in a corner when it lies within 1/6 of both of its nearest edges.
      /// </summary>
      private const float CORNER_TRIANGLE_SIZE_X = 0.16666667f;

      private const float CORNER_TRIANGLE_SIZE_Y = 0.16666667f;

      /// <summary>
      /// A point is central when it lies more than 1/3 from every edge, that is, inside the middle
      /// third in both axes.
      /// </summary>
      private const float CENTRAL_SEGMENT_SQUARE_WIDTH = 0.33333334f;

      private const float CENTRAL_SEGMENT_SQUARE_HEIGHT = 0.33333334f;

      /// <summary>
      /// One entry per neighbour; GetDirection handles order indices 0 to 7.
      /// </summary>
      private const int DIRECTION_COUNT = 8;

      private Vector2 _relativePosition;

      private SegmentType _segmentType;

      private QuaterDiagonal _quaterDiagonal;

      private Quater _quater;

      public TileSegment(Vector2 position)
      {
        _relativePosition = position;
        // All three classifications read only _relativePosition, so they are worked out once here
        // and GetDirection reads the stored results.
        CalculateSegmentType();
        CalculateQuaterDiagonal();
        CalculateQuater();
      }

      /// <summary>
      /// Top is +Y and Right is +X before the flags are applied; each flag negates its axis. Board
      /// always passes its own flags instead of the defaults.
      /// </summary>
      public Utils.Point DirectionToPoint(Direction direction, bool invertHorizontaly = false, bool invertVerticaly = true)
      {
        var result = new Utils.Point(0, 0);

        switch (direction)
        {
          case Direction.Bottom:
            {
              result.Offset(0, -1);
              break;
            }

          case Direction.BottomLeft:
            {
              result.Offset(-1, -1);
              break;
            }

          case Direction.BottomRight:
            {
              result.Offset(1, -1);
              break;
            }

          case Direction.Left:
            {
              result.Offset(-1, 0);
              break;
            }

          case Direction.Right:
            {
              result.Offset(1, 0);
              break;
            }

          case Direction.Top:
            {
              result.Offset(0, 1);
              break;
            }

          case Direction.TopLeft:
            {
              result.Offset(-1, 1);
              break;
            }

          case Direction.TopRight:
            {
              result.Offset(1, 1);
              break;
            }

          default:
            break;
        }

        if (invertHorizontaly)
        {
          result.X = -result.X;
        }

        if (invertVerticaly)
        {
          result.Y = -result.Y;
        }

        return result;
      }

      /// <summary>
      /// Maps the nearest edge to the edge across the cell.
      /// </summary>
      private Direction GetOppositeDirection(QuaterDiagonal quater)
      {
        switch (quater)
        {
          case QuaterDiagonal.Top:
            return Direction.Bottom;

          case QuaterDiagonal.Bottom:
            return Direction.Top;

          case QuaterDiagonal.Left:
            return Direction.Right;

          case QuaterDiagonal.Right:
            return Direction.Left;

          default:
            return Direction.Bottom;
        }
      }

      /// <summary>
      /// Maps a quadrant to the diagonal pointing at the opposite corner.
      /// </summary>
      private Direction GetOppositeDirection(Quater quater)
      {
        switch (quater)
        {
          case Quater.BottomLeft:
            return Direction.TopRight;

          case Quater.TopRight:
            return Direction.BottomLeft;

          case Quater.BottomRight:
            return Direction.TopLeft;

          case Quater.TopLeft:
            return Direction.BottomRight;

          default:
            return Direction.Bottom;
        }
      }

      private Direction QuaterToDirection(QuaterDiagonal quater)
      {
        switch (quater)
        {
          case QuaterDiagonal.Top:
            return Direction.Top;

          case QuaterDiagonal.Bottom:
            return Direction.Bottom;

          case QuaterDiagonal.Left:
            return Direction.Left;

          case QuaterDiagonal.Right:
            return Direction.Right;

          default:
            return Direction.Bottom;
        }
      }

      private Direction QuaterToDirection(Quater quater)
      {
        switch (quater)
        {
          case Quater.BottomLeft:
            return Direction.BottomLeft;

          case Quater.TopRight:
            return Direction.TopRight;

          case Quater.BottomRight:
            return Direction.BottomRight;

          case Quater.TopLeft:
            return Direction.TopLeft;

          default:
            return Direction.Bottom;
        }
      }

      /// <summary>
      /// Folds each coordinate to its distance from the nearer edge before testing. (0.1, 0.05)
      /// folds to 0.1 and 0.05, both below 1/6, so Corner; (0.5, 0.45) stays above 1/3 on both, so
      /// Central; (0.5, 0.2) is neither, so Side.
      /// </summary>
      private void CalculateSegmentType()
      {
        float x = _relativePosition.x > SQUARE_CENTER ?
          1 - _relativePosition.x : _relativePosition.x;
        float y = _relativePosition.y > SQUARE_CENTER ?
          1 - _relativePosition.y : _relativePosition.y;

        if (x < CORNER_TRIANGLE_SIZE_X && y < CORNER_TRIANGLE_SIZE_Y)
        {
          _segmentType = SegmentType.Corner;
          return;
        }

        if (x > CENTRAL_SEGMENT_SQUARE_WIDTH && y > CENTRAL_SEGMENT_SQUARE_HEIGHT)
        {
          _segmentType = SegmentType.Central;
        }
        else
        {
          _segmentType = SegmentType.Side;
        }
      }

      /// <summary>
      /// The two diagonals split the cell into four triangles, one per edge. For (0.8, 0.4), x
      /// exceeds y and 0.2 is not above 0.4, so Right; for (0.3, 0.1), 0.7 exceeds 0.1, so Bottom.
      /// Points on the main diagonal take the second branch.
      /// </summary>
      private void CalculateQuaterDiagonal()
      {
        if (_relativePosition.x > _relativePosition.y)
        {
          _quaterDiagonal =
            1 - _relativePosition.x > _relativePosition.y ?
            QuaterDiagonal.Bottom :
            QuaterDiagonal.Right;
        }
        else
        {
          _quaterDiagonal =
            1 - _relativePosition.x > _relativePosition.y ?
            QuaterDiagonal.Left :
            QuaterDiagonal.Top;
        }
      }

      /// <summary>
      /// A coordinate of exactly 0.5 counts as left or bottom.
      /// </summary>
      private void CalculateQuater()
      {
        if (_relativePosition.x > SQUARE_CENTER)
        {
          _quater = _relativePosition.y > SQUARE_CENTER ?
            Quater.TopRight :
            Quater.BottomRight;
        }
        else
        {
          _quater = _relativePosition.y > SQUARE_CENTER ?
            Quater.TopLeft :
            Quater.BottomLeft;
        }
      }

      /// <summary>
      /// Corner points try the diagonal towards their corner, then the two adjacent edges, then the
      /// two far edges, then the other two diagonals, and the opposite diagonal last. For (0.4,
      /// 0.9), a Side point nearest Top in the TopLeft quadrant, the order is Top, Left, Right,
      /// TopLeft, TopRight, Bottom, BottomLeft, BottomRight.
      /// </summary>
      private Direction GetDirection(int orderIndex)
      {
        var direction = Direction.BottomLeft;

        if (_segmentType == SegmentType.Corner)
        {
          switch (orderIndex)
          {
            case 0:
              direction = QuaterToDirection(_quater);
              break;

            case 1:
            case 2:
              switch (_quater)
              {
                case Quater.BottomLeft:
                  direction = orderIndex == 1
                    ? Direction.Left
                    : Direction.Bottom;
                  break;

                case Quater.BottomRight:
                  direction = orderIndex == 1
                    ? Direction.Right
                    : Direction.Bottom;
                  break;

                case Quater.TopLeft:
                  direction = orderIndex == 1
                    ? Direction.Left
                    : Direction.Top;
                  break;

                case Quater.TopRight:
                  direction = orderIndex == 1
                    ? Direction.Right
                    : Direction.Top;
                  break;
              }
              break;

            case 3:
            case 4:
              switch (_quater)
              {
                case Quater.BottomLeft:
                  direction = orderIndex == 3
                    ? Direction.Top
                    : Direction.Right;
                  break;

                case Quater.BottomRight:
                  direction = orderIndex == 3
                    ? Direction.Left
                    : Direction.Top;
                  break;

                case Quater.TopLeft:
                  direction = orderIndex == 3
                    ? Direction.Right
                    : Direction.Bottom;
                  break;

                case Quater.TopRight:
                  direction = orderIndex == 3
                    ? Direction.Bottom
                    : Direction.Left;
                  break;
              }
              break;

            case 5:
            case 6:
              switch (_quater)
              {
                case Quater.BottomLeft:
                  direction = orderIndex == 5
                    ? Direction.TopLeft
                    : Direction.BottomRight;
                  break;

                case Quater.BottomRight:
                  direction = orderIndex == 5
                    ? Direction.TopRight
                    : Direction.BottomLeft;
                  break;

                case Quater.TopLeft:
                  direction = orderIndex == 5
                    ? Direction.TopRight
                    : Direction.BottomLeft;
                  break;

                case Quater.TopRight:
                  direction = orderIndex == 5
                    ? Direction.BottomRight
                    : Direction.TopLeft;
                  break;
              }
              break;

            case 7:
              direction = GetOppositeDirection(_quater);
              break;
          }
        }
        else if (
          _segmentType == SegmentType.Central
          ||
          _segmentType == SegmentType.Side)
        {
          // Side and central points share the first three steps: nearest edge, then the edge on
          // the quadrant's side, then the other. They differ at steps 3 to 5: a central point
          // tries the opposite edge before any diagonal, while a side point tries both diagonals
          // next to its edge first.
          switch (orderIndex)
          {
            case 0:
              direction = QuaterToDirection(_quaterDiagonal);
              break;

            case 1:
              switch (_quaterDiagonal)
              {
                case QuaterDiagonal.Top:
                  direction = _quater == Quater.TopLeft
                    ? Direction.Left : Direction.Right;
                  break;

                case QuaterDiagonal.Bottom:
                  direction = _quater == Quater.BottomLeft
                    ? Direction.Left : Direction.Right;
                  break;

                case QuaterDiagonal.Left:
                  direction = _quater == Quater.TopLeft
                    ? Direction.Top : Direction.Bottom;
                  break;

                case QuaterDiagonal.Right:
                  direction = _quater == Quater.TopRight
                    ? Direction.Top : Direction.Bottom;
                  break;
              }
              break;

            case 2:
              switch (_quaterDiagonal)
              {
                case QuaterDiagonal.Top:
                  direction = _quater == Quater.TopLeft
                    ? Direction.Right : Direction.Left;
                  break;

                case QuaterDiagonal.Bottom:
                  direction = _quater == Quater.BottomLeft
                    ? Direction.Right : Direction.Left;
                  break;

                case QuaterDiagonal.Left:
                  direction = _quater == Quater.TopLeft
                    ? Direction.Bottom : Direction.Top;
                  break;

                case QuaterDiagonal.Right:
                  direction = _quater == Quater.TopRight
                    ? Direction.Bottom : Direction.Top;
                  break;
              }
              break;

            case 3:
              if (_segmentType == SegmentType.Central)
              {
                direction = GetOppositeDirection(_quaterDiagonal);
              }
              else
              {
                direction = QuaterToDirection(_quater);
              }
              break;

            case 4:
              if (_segmentType == SegmentType.Central)
              {
                direction = QuaterToDirection(_quater);
              }
              else
              {
                switch (_quaterDiagonal)
                {
                  case QuaterDiagonal.Top:
                    direction = _quater == Quater.TopLeft
                      ? Direction.TopRight : Direction.TopLeft;
                    break;

                  case QuaterDiagonal.Bottom:
                    direction = _quater == Quater.BottomLeft
                      ? Direction.BottomRight : Direction.BottomLeft;
                    break;

                  case QuaterDiagonal.Left:
                    direction = _quater == Quater.TopLeft
                      ? Direction.BottomLeft : Direction.TopLeft;
                    break;

                  case QuaterDiagonal.Right:
                    direction = _quater == Quater.BottomRight
                      ? Direction.TopRight : Direction.BottomRight;
                    break;
                }
              }
              break;

            case 5:
              if (_segmentType == SegmentType.Central)
              {
                switch (_quaterDiagonal)
                {
                  case QuaterDiagonal.Top:
                    direction = _quater == Quater.TopLeft
                      ? Direction.TopRight : Direction.TopLeft;
                    break;

                  case QuaterDiagonal.Bottom:
                    direction = _quater == Quater.BottomLeft
                      ? Direction.BottomRight : Direction.BottomLeft;
                    break;

                  case QuaterDiagonal.Left:
                    direction = _quater == Quater.TopLeft
                      ? Direction.BottomLeft : Direction.TopLeft;
                    break;

                  case QuaterDiagonal.Right:
                    direction = _quater == Quater.BottomRight
                      ? Direction.TopRight : Direction.BottomRight;
                    break;
                }
              }
              else
              {
                direction = GetOppositeDirection(_quaterDiagonal);
              }
              break;

            case 6:
              switch (_quaterDiagonal)
              {
                case QuaterDiagonal.Top:
                  direction = _quater == Quater.TopLeft
                    ? Direction.BottomLeft : Direction.BottomRight;
                  break;

                case QuaterDiagonal.Bottom:
                  direction = _quater == Quater.BottomRight
                    ? Direction.TopRight : Direction.TopLeft;
                  break;

                case QuaterDiagonal.Left:
                  direction = _quater == Quater.TopLeft
                    ? Direction.TopRight : Direction.BottomRight;
                  break;

                case QuaterDiagonal.Right:
                  direction = _quater == Quater.BottomRight
                    ? Direction.BottomLeft : Direction.TopLeft;
                  break;
              }
              break;

            case 7:
              direction = GetOppositeDirection(_quater);
              break;
          }
        }

        return direction;
      }

      /// <summary>
      /// Builds a new list on each call; Board walks it in order and stops at the first free cell.
      /// </summary>
      public List<Direction> GetTraverseDirections()
      {
        var result = new List<Direction>();
        // The 8 directions, used for traversing, will always be ordered following a similar schema
        for (int i = 0; i < DIRECTION_COUNT; i++)
        {
          result.Add(GetDirection(i));
        }
        return result;
      }
    }

    #endregion TileSegment
  }
}
