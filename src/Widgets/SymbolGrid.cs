/*
 * Draws a grid of single characters, one per fixed-size cell, split into horizontal pages, and
 * reports the data string of the clicked element. AddElement and ClearElements change the element
 * list and mark layout for rebuild. The layout system then calls CalculateLayoutInputHorizontal or
 * Vertical, which run CalculateSymbolRects to fill _rects, update the page count and layout width,
 * and mark the graphic dirty. OnPopulateMesh then draws each symbol into its rect with a
 * TextGenerator, coloured by hover and press state. The pointer handlers share _highlightIndex,
 * _selectedIndex and _clickIndex, which index _rects and _symbols alike.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Widgets
{
    public class SymbolGrid : MaskableGraphic, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerMoveHandler, ILayoutElement, ILoggable, IEventSystemHandler
    {
        [SerializeField] private Font _font;
        [SerializeField] private int _fontSize;
        /// <summary>
        /// Width of one page in local units; zero or less means a single page that uses the rect's
        /// own width.
        /// </summary>
        [SerializeField] private float _pageWidth;

        private TextGenerator _textGenerator;
        private bool _isPointerInside;
        private bool _isPointerDown;
        /// <summary>
        /// Set while OnPopulateMesh generates text so that FontTextureChanged does nothing during
        /// that pass.
        /// </summary>
        private bool _disableFontTextureRebuiltCallback;
        /// <summary>
        /// Page width times page count, reported as both minWidth and preferredWidth.
        /// </summary>
        private float _layoutWidth;
        private int _pageCount;

        /// <summary>
        /// Largest allowed distance between the fractional row count and its nearest whole number
        /// before CalculateSymbolRects rounds the count down instead.
        /// </summary>
        [SerializeField] private float _roundDelta = 0.2f;
        [SerializeField] private List<Element> _symbols = new List<Element>();
        [SerializeField] private TextAnchor _alignment = TextAnchor.MiddleCenter;
        [SerializeField] private float _lineSpacing = 1f;
        [SerializeField] protected Vector2 _cellSize = new Vector2(75f, 75f);
        [SerializeField] protected RectOffset _padding = new RectOffset();
        [SerializeField] protected Vector2 _spacing = Vector2.zero;
        [SerializeField] private ColorBlock _colors = ColorBlock.defaultColorBlock;
        [SerializeField] private ClickEvent _onClick = new ClickEvent();
        [SerializeField] private PagesEvent _onPageCountChanged = new PagesEvent();

        /// <summary>
        /// Local-space cell rects, where entry i belongs to _symbols[i]; filled only by
        /// CalculateSymbolRects.
        /// </summary>
        private List<Rect> _rects = new List<Rect>();
        /// <summary>
        /// Cell that was under the pointer when it was pressed, or -1.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Cell currently under the pointer, or -1.
        /// </summary>
        private int _highlightIndex = -1;
        /// <summary>
        /// Cell where a press and release matched, kept until the Click event consumes it; -1 when
        /// none.
        /// </summary>
        private int _clickIndex = -1;

        protected static Material s_DefaultText = null;

        protected SymbolGrid()
        {
            this.useLegacyMeshGeneration = false;
        }

        public Vector2 CellSize
        {
            get { return _cellSize; }
            set { SetPropertyUtility.SetStruct(ref _cellSize, value); }
        }

        public RectOffset Padding
        {
            get { return _padding; }
            set { SetPropertyUtility.SetClass(ref _padding, value); }
        }

        public Vector2 Spacing
        {
            get { return _spacing; }
            set { SetPropertyUtility.SetStruct(ref _spacing, value); }
        }

        public int PageCount
        {
            get { return _pageCount; }
        }

        public float PageWidth
        {
            get { return _pageWidth; }
            set
            {
                // Relayout happens only when the width actually changes.
                if (SetPropertyUtility.SetStruct(ref _pageWidth, value))
                {
                    InvalidateLayout();
                }
            }
        }

        public override Texture mainTexture
        {
            get
            {
                // Prefers the font atlas texture, then the assigned material's texture, then the
                // Graphic default.
                if (font != null && font.material != null && font.material.mainTexture != null)
                {
                    return font.material.mainTexture;
                }
                if (m_Material != null)
                {
                    return m_Material.mainTexture;
                }
                return base.mainTexture;
            }
        }

        public Font font
        {
            get { return _font; }
            set
            {
                if (_font != value)
                {
                    UntrackFont(this);
                    _font = value;
                    TrackFont(this);
                    this.SetAllDirty();
                }
            }
        }

        public TextAnchor alignment
        {
            get { return _alignment; }
            set
            {
                if (_alignment != value)
                {
                    _alignment = value;
                    this.SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }

        public int fontSize
        {
            get { return _fontSize; }
            set
            {
                if (_fontSize != value)
                {
                    _fontSize = value;
                    this.SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }

        public float lineSpacing
        {
            get { return _lineSpacing; }
            set
            {
                if (_lineSpacing != value)
                {
                    _lineSpacing = value;
                    this.SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }

        public float pixelsPerUnit
        {
            get
            {
                var localCanvas = this.canvas;
                // Without a canvas no scaling applies. Dynamic fonts, or no font, use the canvas
                // scale factor. A non-dynamic font scales by its own size over the requested size,
                // e.g. a font of size 32 drawn at _fontSize 16 gives 2.
                if (!localCanvas)
                {
                    return 1f;
                }
                if (!font || font.dynamic)
                {
                    return localCanvas.scaleFactor;
                }
                if (_fontSize <= 0 || font.fontSize <= 0)
                {
                    return 1f;
                }
                return (float)font.fontSize / (float)_fontSize;
            }
        }

        public void FontTextureChanged()
        {
            // A destroyed component only unregisters itself.
            if (!this)
            {
                UntrackFont(this);
                return;
            }
            if (!_disableFontTextureRebuiltCallback && this.IsActive())
            {
                // During a canvas rebuild the geometry is regenerated immediately; otherwise the
                // graphic is marked dirty for the next rebuild.
                if (CanvasUpdateRegistry.IsRebuildingGraphics() || CanvasUpdateRegistry.IsRebuildingLayout())
                {
                    UpdateGeometry();
                }
                else
                {
                    this.SetAllDirty();
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            TrackFont(this);
            InvalidateLayout();
        }

        protected override void OnDisable()
        {
            UntrackFont(this);
            base.OnDisable();
        }

        protected override void UpdateGeometry()
        {
            // Without a font the geometry rebuild is skipped.
            if (font != null)
            {
                base.UpdateGeometry();
            }
        }

        /// <summary>
        /// Builds settings for one cell. Pivot zero makes generated vertices relative to the
        /// lower-left of the extents. Horizontal overflow and vertical truncation are fixed. Font
        /// size and style are set only for dynamic fonts.
        /// </summary>
        public TextGenerationSettings GetGenerationSettings(Vector2 extents, Color color)
        {
            var settings = new TextGenerationSettings();
            settings.generationExtents = extents;
            settings.generateOutOfBounds = true;
            settings.textAnchor = _alignment;
            settings.scaleFactor = pixelsPerUnit;
            settings.color = color;
            settings.font = font;
            if (font != null && font.dynamic)
            {
                settings.fontSize = _fontSize;
                settings.fontStyle = FontStyle.Normal;
            }
            settings.lineSpacing = _lineSpacing;
            settings.pivot = Vector2.zero;
            settings.richText = false;
            settings.resizeTextForBestFit = false;
            settings.updateBounds = false;
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            settings.verticalOverflow = VerticalWrapMode.Truncate;
            return settings;
        }

        /// <summary>
        /// Maps an anchor to its normalized pivot, e.g. MiddleRight to (1, 0.5); DrawText uses it
        /// to choose which corner of the cell to snap to pixels.
        /// </summary>
        public static Vector2 GetTextAnchorPivot(TextAnchor anchor)
        {
            switch (anchor)
            {
                case TextAnchor.LowerLeft: return Vector2.zero;
                case TextAnchor.LowerCenter: return new Vector2(0.5f, 0f);
                case TextAnchor.LowerRight: return Vector2.right;
                case TextAnchor.MiddleLeft: return new Vector2(0f, 0.5f);
                case TextAnchor.MiddleCenter: return new Vector2(0.5f, 0.5f);
                case TextAnchor.MiddleRight: return new Vector2(1f, 0.5f);
                case TextAnchor.UpperLeft: return Vector2.up;
                case TextAnchor.UpperCenter: return new Vector2(0.5f, 1f);
                case TextAnchor.UpperRight: return Vector2.one;
                default: return Vector2.zero;
            }
        }

        private void DrawText(Rect rect, VertexHelper toFill, string text, Color color)
        {
            var settings = GetGenerationSettings(rect.size, color);
            if (_textGenerator == null)
            {
                _textGenerator = new TextGenerator();
            }
            _textGenerator.Populate(text, settings);

            var pivot = GetTextAnchorPivot(_alignment);
            var refPoint = Vector2.zero;
            // The snapped corner is the right edge only for right-aligned text and the bottom only
            // for lower-aligned text; the left and top edges are used otherwise.
            refPoint.x = pivot.x == 1f ? rect.xMax : rect.xMin;
            refPoint.y = pivot.y == 0f ? rect.yMin : rect.yMax;
            // The difference between the pixel-snapped corner and the exact corner is added to
            // every vertex, so the whole string shifts as one piece.
            var roundingOffset = this.PixelAdjustPoint(refPoint) - refPoint;

            IList<UIVertex> verts = _textGenerator.verts;
            float unitsPerPixel = 1f / pixelsPerUnit;
            // Loops over all generated vertices except the final four.
            int vertCount = verts.Count - 4;
            var quad = new UIVertex[4];

            for (int i = 0; i < vertCount; i++)
            {
                // Copies vertices into a four-slot buffer, converts them from pixels to local
                // units and moves them from the cell's origin into the cell; a quad is emitted on
                // every fourth vertex.
                int quadIndex = i & 3;
                quad[quadIndex] = verts[i];
                quad[quadIndex].position *= unitsPerPixel;
                quad[quadIndex].position.x += roundingOffset.x + rect.xMin;
                quad[quadIndex].position.y += roundingOffset.y + rect.yMin;
                if (quadIndex == 3)
                {
                    toFill.AddUIVertexQuad(quad);
                }
            }
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
            if (font == null)
            {
                return;
            }

            // Text generation can change the font texture, so the flag mutes FontTextureChanged
            // until every cell is drawn.
            _disableFontTextureRebuiltCallback = true;
            if (_rects != null)
            {
                for (int i = 0; i < _rects.Count; i++)
                {
                    // _rects and _symbols share indices; symbols without a rect are not drawn.
                    DrawText(_rects[i], toFill, _symbols[i].Symbol.ToString(), GetColor(i));
                }
            }
            _disableFontTextureRebuiltCallback = false;
        }

        /// <summary>
        /// Column steps go right from xMin and row steps go down from yMax. With cells 75 and
        /// spacing 5, column 2, row 1 gives x = xMin + 160 and y = yMax - 80.
        /// </summary>
        private Rect GetCellRect(Rect rect, int column, int row)
        {
            return new Rect(rect.xMin + (_cellSize.x + _spacing.x) * column, rect.yMax - (_cellSize.y + _spacing.y) * row, _cellSize.x, _cellSize.y);
        }

        /// <summary>
        /// Works in the RectTransform's local space. The content area is the page width, or the
        /// rect width, minus padding. Each page's filled cells are centred in that area, and one
        /// rect is added per symbol in element order.
        /// </summary>
        private void CalculateSymbolRects()
        {
            var rect = this.rectTransform.rect;
            float pageWidth = _pageWidth > 0f ? _pageWidth : rect.width;
            float left = rect.xMin + _padding.left;
            float bottom = rect.yMin + _padding.bottom;
            float width = pageWidth - _padding.left - _padding.right;
            float height = rect.height - _padding.top - _padding.bottom;

            // The small epsilon absorbs float error. With height 148 and cell 75, exactRows is
            // about 1.974, which rounds to 2 and stays because it is within 0.2. With height 120,
            // exactRows is about 1.601, which rounds to 2 but is 0.399 away, so it falls back to
            // 1.
            float exactRows = height / _cellSize.y + 0.001f;
            int rows = Mathf.RoundToInt(exactRows);
            if (Mathf.Abs(rows - exactRows) > _roundDelta)
            {
                rows = Mathf.FloorToInt(exactRows);
            }

            var contentRect = new Rect(left, bottom, width, height);
            int columns = Mathf.Max(0, Mathf.FloorToInt(width / _cellSize.x + 0.001f));
            rows = Mathf.Max(0, rows);
            int cellsPerPage = columns * rows;

            int pageCount;
            // Paging only applies with a positive page width and at least one cell. Otherwise
            // there is one page, and only the first cellsPerPage symbols get rects.
            if (cellsPerPage <= 0 || _pageWidth <= 0f)
            {
                pageCount = 1;
            }
            else
            {
                // Ceiling division: 10 symbols with 4 cells per page give 2 full pages plus 1 for
                // the remainder, so 3 pages.
                pageCount = _symbols.Count / cellsPerPage + (_symbols.Count % cellsPerPage > 0 ? 1 : 0);
            }

            // Listeners hear about the page count only when it changes.
            if (SetPropertyUtility.SetStruct(ref _pageCount, pageCount))
            {
                _onPageCountChanged.Invoke(_pageCount);
            }

            _layoutWidth = pageWidth * _pageCount;

            if (_rects != null)
            {
                _rects.Clear();
            }
            if (_rects != null && columns > 0 && rows > 0)
            {
                for (int page = 0; page < _pageCount; page++)
                {
                    int first = cellsPerPage * page;
                    int last = Mathf.Min(_symbols.Count, first + cellsPerPage);
                    int count = last - first;
                    // For the last page, e.g. 6 symbols with 4 columns gives 2 rows. A page with
                    // fewer symbols than columns uses only that many columns.
                    int pageRows = count / columns + (count % columns > 0 ? 1 : 0);
                    int pageColumns = count >= columns ? columns : count % columns;

                    // Half of the unused width and height centres the filled block inside the
                    // content area. Spacing is not part of this width.
                    var offset = new Vector2((contentRect.width - pageColumns * _cellSize.x) * 0.5f, (contentRect.height - pageRows * _cellSize.y) * 0.5f);
                    // Pages sit side by side, each one page width further right. The rect is
                    // lowered by one cell height because GetCellRect places row 0 starting at
                    // yMax, so row 0 ends up at the top of the centred block.
                    var pageRect = new Rect(contentRect.xMin + page * _pageWidth + offset.x, contentRect.yMin + offset.y - CellSize.y, pageColumns * CellSize.x, pageRows * CellSize.y);

                    for (int i = 0; i < count; i++)
                    {
                        _rects.Add(GetCellRect(pageRect, i % columns, i / columns));
                    }
                }
            }

            this.SetAllDirty();
        }

        /// <summary>
        /// Inactive draws the disabled colour. The hovered cell is highlighted only when nothing is
        /// pressed, or when it is the pressed cell, which then shows the pressed colour. Dragging a
        /// press onto another cell leaves both cells at the normal colour.
        /// </summary>
        private Color GetColor(int index)
        {
            if (!this.IsActive())
            {
                return _colors.disabledColor;
            }

            if (index == _highlightIndex && (_selectedIndex == -1 || _highlightIndex == _selectedIndex))
            {
                return index == _selectedIndex ? _colors.pressedColor : _colors.highlightedColor;
            }

            return _colors.normalColor;
        }

        /// <summary>
        /// Every event first recomputes the hovered cell from the pointer position, then applies
        /// the event. The mesh is redrawn only if the hovered or pressed cell changed.
        /// </summary>
        private void EvaluateAndTransitionToSelectionState(PointerEventData eventData, PointerEvent pointerEvent)
        {
            if (!this.IsActive())
            {
                return;
            }

            bool changed = false;
            Logging.SetLogLevel(LogLevel.WARN);

            if (SetPropertyUtility.SetStruct(ref _highlightIndex, GetSelectedCell(eventData)))
            {
                changed = true;
            }

            switch (pointerEvent)
            {
                case PointerEvent.Enter:
                    _isPointerInside = true;
                    break;
                case PointerEvent.Leave:
                    _isPointerInside = false;
                    if (SetPropertyUtility.SetStruct(ref _highlightIndex, -1))
                    {
                        changed = true;
                    }
                    break;
                case PointerEvent.Press:
                    _isPointerDown = true;
                    // Press captures whichever cell is hovered, possibly -1.
                    if (SetPropertyUtility.SetStruct(ref _selectedIndex, _highlightIndex))
                    {
                        changed = true;
                    }
                    break;
                case PointerEvent.Release:
                    // A click is armed only if the release happens inside the widget, on the same
                    // cell that was pressed.
                    if (_isPointerDown && _isPointerInside && _selectedIndex == _highlightIndex)
                    {
                        _clickIndex = _selectedIndex;
                    }
                    if (SetPropertyUtility.SetStruct(ref _selectedIndex, -1))
                    {
                        changed = true;
                    }
                    _isPointerDown = false;
                    break;
                case PointerEvent.Click:
                    // The pointer-click event comes after pointer-up, so it fires the cell armed
                    // by the release and then clears it.
                    if (_clickIndex >= 0)
                    {
                        Press(_clickIndex);
                        _clickIndex = -1;
                    }
                    break;
            }

            if (changed)
            {
                this.SetVerticesDirty();
            }
        }

        private int GetSelectedCell(PointerEventData eventData)
        {
            Vector2 localPosition;
            // Uses the camera the pointer entered with; -1 when the point cannot be mapped into
            // the rectangle.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform, eventData.position, eventData.enterEventCamera, out localPosition))
            {
                return GetSelectedCell(localPosition);
            }
            return -1;
        }

        private int GetSelectedCell(Vector2 position)
        {
            // Returns the first rect in index order that contains the point, or -1 over padding,
            // gaps or empty space.
            for (int i = 0; i < _rects.Count; i++)
            {
                if (_rects[i].Contains(position))
                {
                    return i;
                }
            }
            return -1;
        }

        private void Press(int index)
        {
            if (this.IsActive())
            {
                // Sends the element's data string, not its symbol, and only while active.
                _onClick.Invoke(_symbols[index].Data);
            }
        }

        /// <summary>
        /// Both mutators only mark layout for rebuild; _rects stays as it is until the next layout
        /// pass.
        /// </summary>
        public void ClearElements()
        {
            _symbols.Clear();
            InvalidateLayout();
        }

        public void AddElement(char symbol, string data)
        {
            _symbols.Add(new Element(symbol, data));
            InvalidateLayout();
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                EvaluateAndTransitionToSelectionState(eventData, PointerEvent.Press);
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                EvaluateAndTransitionToSelectionState(eventData, PointerEvent.Release);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            EvaluateAndTransitionToSelectionState(eventData, PointerEvent.Enter);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            EvaluateAndTransitionToSelectionState(eventData, PointerEvent.Leave);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                EvaluateAndTransitionToSelectionState(eventData, PointerEvent.Click);
            }
        }

        public virtual void OnPointerMove(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                EvaluateAndTransitionToSelectionState(eventData, PointerEvent.Move);
            }
        }

        public void SetLayoutDirty()
        {
            LayoutRebuilder.MarkLayoutForRebuild(this.rectTransform);
        }

        private void InvalidateLayout()
        {
            LayoutRebuilder.MarkLayoutForRebuild(this.rectTransform);
        }

        /// <summary>
        /// Both layout passes recompute the full cell layout, so page count and width are current
        /// before widths are queried.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            CalculateSymbolRects();
        }

        public virtual void CalculateLayoutInputVertical()
        {
            CalculateSymbolRects();
        }

        public virtual float minWidth
        {
            // Lets a parent layout, such as scroll content, widen to fit all pages.
            get { return _layoutWidth; }
        }

        public virtual float preferredWidth
        {
            get { return _layoutWidth; }
        }

        public virtual float flexibleWidth
        {
            get { return -1f; }
        }

        /// <summary>
        /// -1 leaves height to the parent layout.
        /// </summary>
        public virtual float minHeight
        {
            get { return -1f; }
        }

        public virtual float preferredHeight
        {
            get { return -1f; }
        }

        public virtual float flexibleHeight
        {
            get { return -1f; }
        }

        public virtual int layoutPriority
        {
            get { return 0; }
        }

        private static void TrackFont(SymbolGrid symbolGrid)
        {
        }

        private static void UntrackFont(SymbolGrid symbolGrid)
        {
        }

        [Serializable]
        public class Element
        {
            public char Symbol;
            public string Data;

            public Element()
            {
            }

            public Element(char symbol, string data)
            {
                Symbol = symbol;
                Data = data;
            }
        }

        [Serializable]
        public class ClickEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class PagesEvent : UnityEvent<int>
        {
        }

        private enum PointerEvent
        {
            Enter = 0,
            Leave = 1,
            Move = 2,
            Press = 3,
            Release = 4,
            Click = 5,
        }
    }
}
