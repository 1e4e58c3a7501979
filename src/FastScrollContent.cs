/*
 * Virtualizes a vertical list. A delegate supplies the row count, the row height and the cell
 * contents, and only enough cell objects for the viewport plus a margin are kept alive. As the
 * content scrolls, those cells are moved between rows. _cells holds one slot per row, and each
 * slot is either null or a live cell; _cellCount counts the live ones. UpdateData resizes the
 * slots and caps the live cells through UpdateCellsCount. LateUpdate measures the visible band
 * each frame and lets UpdateCells move cells from rows outside the band to empty rows inside it.
 * SetDelegate has to run before UpdateData or the first LateUpdate, since both read the delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FastScrollContent : MonoBehaviour, ILoggable
{
    /// <summary>
    /// Callbacks the list depends on. GetCellComponent picks the component stored for each new cell
    /// object, UpdateCell fills a cell for a row index, and FirstVisibleChanged is called when the
    /// top visible row changes.
    /// </summary>
    public interface IFastScrollDelegate
    {
        int CellCount { get; }
        float CellHeight { get; }
        void UpdateCell(MonoBehaviour cell, int index);
        MonoBehaviour GetCellComponent(GameObject cellObject);
        void FirstVisibleChanged(int index);
    }

    #region INSPECTOR FIELDS

    [SerializeField]
    private RectTransform _scrollContent;

    [SerializeField]
    private RectTransform _viewPort;

    [SerializeField]
    private GameObject _cellPrefab;

    #endregion

    #region FIELDS

    public string PrefabName = string.Empty;

    /// <summary>
    /// Starts at -1, so the first UpdateCells pass that finds a top row always reports it through
    /// FirstVisibleChanged.
    /// </summary>
    private int _firstVisibleIndex = -1;
    private float _topOffset;

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Changes under 0.1 are ignored. Otherwise the content height becomes rows × height + offset
    /// (10 rows of 80 with offset 40 gives 840), and the next LateUpdate repositions every cell.
    /// </summary>
    public void SetTopOffset(float value)
    {
        if (System.Math.Abs(_topOffset - value) > 0.1)
        {
            _needFullUpdate = true;
            _topOffset = value;
            _scrollContent.sizeDelta = new Vector2(_scrollContent.sizeDelta.x, _delegate.CellHeight * _delegate.CellCount + _topOffset);
        }
    }

    public int FirstVisibleIndex { get { return _firstVisibleIndex; } } 

    #endregion // PROPERTIES

    /// <summary>
    /// Padding in rows: the band reaches this many row heights past each viewport edge, and
    /// UpdateCellsCount keeps twice this many spare cells.
    /// </summary>
    private const int ADDITIONAL_CARDS_MULTIPLIER = 2;

    /// <summary>
    /// One slot per row index, where null means the row has no cell object; after UpdateData its
    /// length equals the delegate's CellCount.
    /// </summary>
    private List<MonoBehaviour> _cells = new List<MonoBehaviour>();
    
    /// <summary>
    /// Band edges used by the last UpdateCells pass, measured downward from the content top;
    /// LateUpdate compares against them to skip frames where nothing moved.
    /// </summary>
    private float _viewportTop;
    private float _viewportBottom;
    
    private float _viewPortHeight;
    private bool _viewPortWasChanged;

    private int _cellCount;

    /// <summary>
    /// Makes the next UpdateCells refill and reposition every live cell, not only the ones it
    /// moves.
    /// </summary>
    private bool _needFullUpdate;

    private IFastScrollDelegate _delegate;
    public void SetDelegate(IFastScrollDelegate value)
    {
        _delegate = value;
    }

    /// <summary>
    /// Pads _cells with nulls, or destroys and trims the cells past the new count, then resizes the
    /// content. The full refresh is scheduled even when the count is unchanged, so calling this
    /// after editing row data redraws the cells.
    /// </summary>
    public void UpdateData()
    {
        int totalCount = _delegate.CellCount;

        if (!ReferenceEquals(_delegate, null) && totalCount != _cells.Count)
        {
            if (_cells.Count > totalCount)
            {
                int from = totalCount;
                int len = _cells.Count - from;

                // Reached only when the delegate reports a negative count; every cell is destroyed
                // and the list emptied.
                if (from < 0 || len <= 0)
                {
                    _cellCount = 0;
                    foreach (var cell in _cells)
                    {
                        if (cell != null)
                            Destroy(cell.gameObject);
                    }
                    _cells.Clear();
                }
                else
                {
                    for (var i = from; i < from + len; ++i)
                    {
                        if (_cells[i] != null)
                        {
                            Destroy(_cells[i].gameObject);
                            // Only slots that held a cell lower _cellCount, so empty slots in the
                            // removed range leave it unchanged.
                            --_cellCount;
                        }
                    }
                    _cells.RemoveRange(from, len);

                    UpdateCellsCount();
                }
            }
            else
            {
                while (_cells.Count < totalCount) _cells.Add(null);
                UpdateCellsCount();
            }
            _scrollContent.sizeDelta = new Vector2(_scrollContent.sizeDelta.x, _delegate.CellHeight * totalCount + _topOffset);
        }

        _needFullUpdate = true;
    }

    /// <summary>
    /// Keeps the live cell count at the rows that fit in the viewport plus four spares, or at the
    /// row count when that is smaller. Example: a viewport of 500, rows of 100 and 30 rows give 5 +
    /// 4 = 9 cells. New cells fill the lowest-index empty slots, and surplus cells are destroyed
    /// from the lowest index up. Until LateUpdate measures the viewport, the viewport height is 0,
    /// so a non-empty list is capped at four.
    /// </summary>
    private void UpdateCellsCount()
    {
        float cellHeight = _delegate.CellHeight;
        int totalCount = _delegate.CellCount;
        int maxCount = (int)(_viewPortHeight / cellHeight);
        if (totalCount > maxCount) totalCount = maxCount + ADDITIONAL_CARDS_MULTIPLIER * 2;
        while (totalCount > _cellCount)
        {
            bool success = false;
            for (int i = 0; i < _cells.Count; ++i)
            {
                if (_cells[i] == null)
                {
                    var cell = CreateCell(i);
                    ++_cellCount;
                    _cells[i] = (cell);
                    success = true;
                    break;
                }
            }
            // Every slot already holds a cell, so the loop stops here instead of spinning.
            if (!success)
            {
                if (this.IsLogEnabled()) this.LogWarning("new visual representation of a cell was not created");
                break;
            }
        }

        // Shared across iterations, so each scan resumes after the slot destroyed last.
        int currentIndex = 0;
        while (totalCount < _cellCount)
        {
            bool success = false;
            for (; currentIndex < _cells.Count; ++currentIndex)
            {
                MonoBehaviour cell = _cells[currentIndex];
                if (cell != null)
                {
                    Destroy(cell.gameObject);
                    _cells[currentIndex] = null;
                    success = true;
                    --_cellCount;
                    break;
                }
            }
            if (!success)
            {
                if (this.IsLogEnabled()) this.LogWarning("can't delete a cell");
                break;
            }
        }
    }

    /// <summary>
    /// Loads the prefab from Resources by PrefabName when none is assigned. Each cell is sized to
    /// the content width and row height, anchored top-centre and placed at y = −(offset + index ×
    /// height); offset 40, height 100 and index 3 give −340.
    /// </summary>
    private MonoBehaviour CreateCell(int index)
    {
        if (_cellPrefab == null) _cellPrefab = Resources.Load(PrefabName) as GameObject;

        GameObject card = Instantiate(_cellPrefab);
        card.SetActive(true);
        float cellHeight = _delegate.CellHeight;
        RectTransform cardRectTransform = card.transform as RectTransform;
        card.transform.SetParent(_scrollContent, false);
        cardRectTransform.sizeDelta = new Vector2(_scrollContent.rect.width, cellHeight);
        cardRectTransform.anchorMin = new Vector2(0.5f, 1);
        cardRectTransform.anchorMax = new Vector2(0.5f, 1);
        cardRectTransform.anchoredPosition = new Vector2(0, -_topOffset - index * cellHeight);
        var cardHandler = _delegate.GetCellComponent(card);
        _delegate.UpdateCell(cardHandler, index);

        return cardHandler;
    }

    /// <summary>
    /// Re-caps the cell count when the viewport height moved by more than half a unit, then
    /// recomputes the padded band and refreshes when an edge moved or a full update is pending.
    /// </summary>
    void LateUpdate()
    {
        _viewPortWasChanged |= Math.Abs(_viewPortHeight - _viewPort.rect.height) > 0.5f;
        if (_viewPortWasChanged)
        {
            _viewPortHeight = _viewPort.rect.height;
            _viewPortWasChanged = false;
            UpdateCellsCount();
        }

        // Distance from the content top down to the viewport top. With anchorMax.y at 1 the second
        // term is zero, so content scrolled up by 250 gives 250.
        float viewportTop =     _scrollContent.offsetMax.y - _viewPortHeight * (_scrollContent.anchorMax.y - 1);
        float viewportTopStrict = viewportTop - _delegate.CellHeight * ADDITIONAL_CARDS_MULTIPLIER;
        // Example: rows of 100, a viewport of 500 and a top of 250 give a band from 50 to 950.
        float viewportBottom =  viewportTop + _viewPortHeight + _delegate.CellHeight * ADDITIONAL_CARDS_MULTIPLIER;
        bool posChanged = Math.Abs(viewportTopStrict - _viewportTop) > 0.5f || Math.Abs(viewportBottom - _viewportBottom) > 0.5f;
        if (posChanged || _needFullUpdate)
        {
            _viewportTop = viewportTopStrict;
            _viewportBottom = viewportBottom;
            UpdateCells();
            _needFullUpdate = false;
        }
    }

    /// <summary>
    /// Walks the rows top to bottom, listing rows inside the band without a cell and rows outside
    /// it with one, then moves cells from the second list to the first. A row is inside only if its
    /// top is below the band top and its bottom is within the band. With the band 50..950 and rows
    /// of 100, that is rows 1 to 8.
    /// </summary>
    private void UpdateCells()
    {
        var reuseIndices = new List<int>();
        var newIndices = new List<int>();

        float cellHeight = _delegate.CellHeight;

        float itemTop = _topOffset;
        float itemBottom = _topOffset + cellHeight;

        var foundFirst = false;

        for (int i = 0; i < _cells.Count; ++i)
        {
            if (itemTop > _viewportTop && itemBottom <= _viewportBottom)
            {
                // The first row whose bottom lies more than two rows below the band's top is the
                // top row of the viewport, even when it is partly scrolled past.
                if (!foundFirst && itemBottom > _viewportTop + cellHeight * ADDITIONAL_CARDS_MULTIPLIER)
                {
                    foundFirst = true;
                    if (_firstVisibleIndex != i)
                    {
                        _firstVisibleIndex = i;
                        _delegate.FirstVisibleChanged(_firstVisibleIndex);
                    }
                }

                // During a full update, every live cell is refilled and repositioned, inside or
                // outside the band.
                if (_cells[i] == null) newIndices.Add(i);
                else if (_needFullUpdate)
                {
                    _delegate.UpdateCell(_cells[i], i);
                    (_cells[i].transform as RectTransform).anchoredPosition = new Vector2(0, -itemTop);
                }
            }
            else
            {
                if (_cells[i] != null)
                {
                    reuseIndices.Add(i);
                    if (_needFullUpdate)
                    {
                        _delegate.UpdateCell(_cells[i], i);
                        (_cells[i].transform as RectTransform).anchoredPosition = new Vector2(0, -itemTop);
                    }
                }
            }
            itemTop = itemBottom;
            itemBottom += cellHeight;
        }

        // When there are fewer spare cells than empty rows, this pass moves nothing.
        if (newIndices.Count > reuseIndices.Count) return;

        foreach (int i in newIndices)
        {
            // The spare cell from the highest-index outside row is taken first, and its old slot
            // is emptied so each cell belongs to one row.
            _cells[i] = _cells[reuseIndices.Last()];
            _cells[reuseIndices.Last()] = null;
            reuseIndices.RemoveAt(reuseIndices.Count - 1);
            _delegate.UpdateCell(_cells[i], i);
            (_cells[i].transform as RectTransform).anchoredPosition = new Vector2(0, -_topOffset - i * cellHeight);
        }
    }
}
