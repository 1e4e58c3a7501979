/*
 * Renders a 15 by 15 board into a UGUI canvas as one mesh textured by the active BoardStyle. When
 * Unity rebuilds the graphic, OnPopulateMesh fills a flat vertex list in paint order (background,
 * then per-cell arrows, then layered cell art with a special tile slotted in at a style-chosen
 * layer) and hands it to the VertexHelper four vertices at a time as quads. Square types come from
 * the sibling Board component's BoardLink, with an empty Elements.Board standing in when that link
 * is null. Theme and language listeners are added in OnEnable and removed in OnDisable, and both
 * mark the graphic dirty so the mesh is rebuilt.
 */
using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Engine;
using Game;
using UnityEngine;
using UnityEngine.UI;
using Elements;
using Systems;

namespace Widgets
{
    /// <summary>
    /// Кастомная рисовалка доски.
    /// Рендерит полностью динамическую доску в UGUI-Canvas одним мешем с одной текстурой.
    /// </summary>
    [RequireComponent(typeof(Board))]
    public class BoardPainter : MaskableGraphic, IThemeManagerListener, ILayoutElement
    {
        [SerializeField] private BoardStyle _boardStyle;
        /// <summary>
        /// Takes precedence over the serialized style whenever it is non-null; setting it back to
        /// null falls back to _boardStyle.
        /// </summary>
        private BoardStyle _overrideStyle;
        public BoardStyle OverrideStyle
        {
            get 
            {
                return _overrideStyle;
            }
            set 
            {
                _overrideStyle = value;
                SetAllDirty();
            }
        }
        public BoardStyle BoardStyle 
        {
            get
            {
                return (_overrideStyle != null) ? _overrideStyle : _boardStyle;
            }
            set 
            {
                // Writes only the serialized style, so while an override is set the new value
                // stays hidden until the override is cleared.
                _boardStyle = value;
                SetAllDirty();
            }
        }
        private Board _board;
        public Board Board
        {
            get
            {
                // Cached on first use; RequireComponent ensures a Board sits on the same
                // GameObject.
                if(_board == null)
                {
                    _board = GetComponent<Board>();
                }
                return _board;
            }
        }
        /// <summary>
        /// Added to every quad in AddDrawInfo, so these shift the whole mesh, background included.
        /// </summary>
        public float XOffset;
        public float YOffset;
        public override Texture mainTexture
        {
            get 
            {
                // The white texture is returned when no style is set, but FillVBO then emits no
                // vertices, so nothing is drawn with it.
                return BoardStyle == null ? s_WhiteTexture : BoardStyle.Texture;
            }
        }
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            var vbo = new List<UIVertex>();
            FillVBO(vbo);
            vh.Clear();
            var tmpVerts = new UIVertex[4];
            // Relies on the list length being a multiple of four; AddDrawInfo adds exactly four
            // vertices or none. Example: a background plus two layers on one cell gives 12
            // vertices, read as 3 quads.
            for(int i = 0; i < vbo.Count; i += 4)
            {
                vbo.CopyTo(i, tmpVerts, 0, 4);
                vh.AddUIVertexQuad(tmpVerts);
            }
        }
        private void FillVBO(List<UIVertex> vbo)
        {
            // Without a style the VertexHelper has already been cleared, so the graphic renders
            // empty.
            if(BoardStyle != null)
            {
                Draw(vbo);
            }
        }
        private Rect GetDrawRect()
        {
            return rectTransform.rect;
        }
        private void Draw(List<UIVertex> vbo)
        {
            // Later quads in the single mesh paint over earlier ones, so this order puts arrows
            // above the background and cell art above the arrows.
            DrawBackground(vbo);
            DrawCellArrows(vbo);
            DrawCells(vbo);
        }
        private void DrawBackground(List<UIVertex> vbo)
        {
            Rect rc = GetDrawRect();
            var info = BoardStyle.GetBackgroundDrawInfo(new Vector2(rc.width, rc.height));
            if(info != null)
            {
                // rc.min is the rect's lower-left corner in local space; the style's quad
                // positions are relative to it.
                AddDrawInfo(vbo, info, rc.min, color);
            }
        }
        /// <summary>
        /// The running match's language wins, then the game settings, then ENG_US when neither
        /// singleton is available.
        /// </summary>
        private LangID GetCurrentLangID()
        {
            var engine = Singleton<EngineAPI>.Instance;
            var match = engine != null ? engine.Match : null;
            if(match != null) return match.MatchLanguage;
            if(Singleton<GameSettings>.Instance != null) return Singleton<GameSettings>.Instance.LanguageID;
            return LangID.ENG_US;
        }
        private void DrawCells(List<UIVertex> vbo)
        {
            Elements.Board link = Board.BoardLink;
            // With an empty board every square reads as squareNormal unless its proxy says
            // otherwise.
            if(link == null) link = new Elements.Board();
            LangID language = GetCurrentLangID();
            Rect rc = GetDrawRect();
            // Example: a 600 by 600 rect gives 40 by 40 cells.
            Vector2 cellSize = new Vector2(rc.width / 15f, rc.height / 15f);
            BoardStyle style = BoardStyle;
            // One layer list per square type, indexed by casting the SquareType to int; each
            // entry's key is a layer number compared with SpecialLayer below.
            var drawCells = new List<KeyValuePair<int, BoardElementDrawInfo>>[6];
            for(int i = 0; i < 6; ++i)
            {
                drawCells[i] = style.GetCellDrawInfo(language, (Elements.SquareType)i, cellSize);
            }
            var specialCellDrawInfo = style.GetSpecialDrawInfo(cellSize);
            Color specialBlendColor = style.SpecialBlendColor;
            for(int i = 0; i < 15; ++i)
            {
                for(int j = 0; j < 15; ++j)
                {
                    Utils.Point pt = new Utils.Point(i, j);
                    Elements.SquareType sqType = Elements.SquareType.squareNormal;
                    // The centre square is forced to squareCenter whatever the board proxy
                    // reports.
                    if(i == 7 && j == 7)
                    {
                        sqType = Elements.SquareType.squareCenter;
                    }
                    else
                    {
                        var proxy = link.GetBoardSquareProxy(pt);
                        if(proxy != null)
                        {
                            sqType = proxy.Type;
                        }
                    }
                    // A non-negative index from the Board wins; a negative one falls through to
                    // the style's own special tile layout.
                    int specialIndex = Board.GetSpecialTileIndex(pt);
                    int specialLayer = style.SpecialLayer;
                    if(specialIndex < 0 && style.SpecialInfo != null)
                    {
                        specialIndex = style.SpecialInfo.GetSpecialTileIndexAt(pt);
                    }
                    BoardElementDrawInfo specialCellInfo = null;
                    // Leaves specialCellInfo null when the index has no entry, which then skips
                    // the special quad.
                    specialCellDrawInfo.TryGetValue(specialIndex, out specialCellInfo);
                    // i runs along x and j along y, so cell (0,0) sits at the rect's lower-left
                    // corner.
                    Vector2 offsets = rc.min + new Vector2(cellSize.x * i, cellSize.y * j);
                    bool specialDrawn = false;
                    // The special quad goes in just before the first layer whose key exceeds
                    // SpecialLayer. Example: keys 0, 1, 3 with SpecialLayer 1 draw 0, 1, special,
                    // 3; if no key exceeds it, the check after the loop draws the special quad
                    // last, and specialDrawn keeps it to one per cell.
                    foreach(var cellInfo in drawCells[(int)sqType])
                    {
                        if(cellInfo.Key > specialLayer && !specialDrawn)
                        {
                            specialDrawn = true;
                            if(specialCellInfo != null) AddDrawInfo(vbo, specialCellInfo, offsets, specialBlendColor);
                        }
                        AddDrawInfo(vbo, cellInfo.Value, offsets, color);
                    }
                    if(!specialDrawn && specialCellInfo != null) AddDrawInfo(vbo, specialCellInfo, offsets, specialBlendColor);
                }
            }
        }

        private void DrawCellArrows(List<UIVertex> vbo)
        {
            var board = gameObject.GetComponent<Board>();
            Elements.Board link = board.BoardLink;
            if(link == null) link = new Elements.Board();
            // Uses the pixel-adjusted rect, while background and cells use rectTransform.rect.
            Rect rc = GetPixelAdjustedRect();
            Vector2 cellSize = new Vector2(rc.width / 15f, rc.height / 15f);
            BoardArrowDrawInfo[] drawArrows = new BoardArrowDrawInfo[6];
            for(int i = 0; i < 6; ++i)
            {
                drawArrows[i] = BoardStyle.GetArrowDrawInfo((Elements.SquareType)i, cellSize);
            }
            for(int i = 0; i < 15; ++i)
            {
                for(int j = 0; j < 15; ++j)
                {
                    // Unlike DrawCells, the centre square is not forced here; its arrows follow
                    // the proxy type.
                    Elements.SquareType sqType = Elements.SquareType.squareNormal;
                    var proxy = link.GetBoardSquareProxy(new Utils.Point(i, j));
                    if(proxy != null)
                    {
                        sqType = proxy.Type;
                    }
                    BoardArrowDrawInfo arrow = drawArrows[(int)sqType];
                    if(arrow != null)
                    {
                        Vector2 offset = rc.min + new Vector2(cellSize.x * i, cellSize.y * j);
                        // Border cells get no arrow pointing off the grid: column 0 has no left,
                        // column 14 no right, row 0 no bottom, row 14 no top.
                        if(i != 0) AddDrawInfo(vbo, arrow.Left, offset, color);
                        if(i != 14) AddDrawInfo(vbo, arrow.Right, offset, color);
                        if(j != 0) AddDrawInfo(vbo, arrow.Bottom, offset, color);
                        if(j != 14) AddDrawInfo(vbo, arrow.Top, offset, color);
                    }
                }

            }
        }
        private void AddDrawInfo(List<UIVertex> vbo, BoardElementDrawInfo info, Vector2 offset, Color color)
        {
            // Skipping null entirely, rather than adding partial vertices, keeps the vertex count
            // a multiple of four.
            if(info != null) 
            {
                Vector2 manualOffset = new Vector2(XOffset, YOffset);
                AddVertex(vbo, offset + manualOffset + info.Pos0, info.UV0, color);
                AddVertex(vbo, offset + manualOffset + info.Pos1, info.UV1, color);
                AddVertex(vbo, offset + manualOffset + info.Pos2, info.UV2, color);
                AddVertex(vbo, offset + manualOffset + info.Pos3, info.UV3, color);
            }
        }
        private void AddVertex(List<UIVertex> vbo, Vector2 pos, Vector2 uv, Color color)
        {
            // Starts from Unity's default vertex; only color, position and uv0 are overridden.
            UIVertex tile = UIVertex.simpleVert;
            tile.color = color;
            tile.position = pos;
            tile.uv0 = uv;
            vbo.Add(tile);
        }
        public void ThemeChanged(Theme newTheme)
        {
            // Goes through the BoardStyle setter, which marks the graphic dirty.
            BoardStyle = newTheme.BoardStyle;
        }
        private void LanguageSelected(LangID langId)
        {
           // Cell draw info is looked up per language, so the mesh has to be rebuilt.
           SetAllDirty();
        }
        protected override void OnEnable()
        {
            // Listeners are registered only if the singletons exist at enable time.
            base.OnEnable();
            var themeManager = Singleton<ThemeManager>.Instance;
            if(themeManager != null) themeManager.AddListener(this);
            var signals = Singleton<GameSignals>.Instance;
            if(signals != null) signals.LanguageSelected.AddListener(LanguageSelected);
        }
        protected override void OnDisable()
        {
            // Removal mirrors OnEnable so a disabled painter no longer rebuilds on theme or
            // language events.
            base.OnDisable();
            var themeManager = Singleton<ThemeManager>.Instance;
            if(themeManager != null) themeManager.RemoveListener(this);
            var signals = Singleton<GameSignals>.Instance;
            if(signals != null) signals.LanguageSelected.RemoveListener(LanguageSelected);
        }
        #region ILayoutElement
            /// <summary>
            /// Minimums of 0 and preferred and flexible sizes of -1 leave the element's size to the
            /// parent layout and any other layout elements.
            /// </summary>
            public virtual float preferredWidth { get { return -1f; } }
            public virtual float preferredHeight { get { return -1f; } }
            public virtual float minWidth { get { return 0f; } }
            public virtual float minHeight { get { return 0f; } }
            public virtual float flexibleWidth { get { return -1f; } }
            public virtual float flexibleHeight { get { return -1f; } }
            public virtual int layoutPriority { get { return 0; } }
            /// <summary>
            /// No-op because every size reported above is constant.
            /// </summary>
            public virtual void CalculateLayoutInputHorizontal() {}
            public virtual void CalculateLayoutInputVertical() {}
        #endregion 
    }
}
