/*
 * Holds a board skin as an asset: a texture atlas, a list of named board elements with pixel
 * rectangles, and reference cell and board sizes. It turns those elements into quad draw data.
 * Each public getter picks elements by a TileId built from a fixed name or pattern.
 * GetBoardDrawInfo or AddArrow then normalise the element's pixel rectangle against a reference
 * size, compute atlas UVs, and expand the min and max corners into four corners with RectToQuad.
 * Positions come out in units of one cell or one board and can then be multiplied by an optional
 * size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
// ReSharper disable once CheckNamespace
namespace Widgets
{
	using Elements;

    [Serializable]
    public class BoardStyle : ScriptableObject, IBoardStyle
    {
        // ReSharper disable once InconsistentNaming
        [SerializeField]
        private Texture2D _texture;

        // ReSharper disable once InconsistentNaming
        [SerializeField]
        private Vector2 _cellSize = Vector2.zero;

        // ReSharper disable once InconsistentNaming
        [SerializeField]
        private Vector2 _boardSize = Vector2.zero;

        // ReSharper disable once InconsistentNaming
        [SerializeField]
        public List<BoardElement> BoardElements = new List<BoardElement>();

        // ReSharper disable once InconsistentNaming
        [SerializeField]
        private int _specialLayer;

        // ReSharper disable once InconsistentNaming
        [SerializeField]
        public BoardStyleSpecialInfo SpecialInfo;

        // ReSharper disable once InconsistentNaming
        [SerializeField]
        private Color _specialBlendColor = Color.white;

        public Texture2D Texture
        {
            get
            {
                return _texture;
            }
            set
            {
                _texture = value;
            }
        }

        /// <summary>
        /// Reference size for cell, special and arrow elements; when left at zero, each element is
        /// normalised against its own Size and no centring offset is added.
        /// </summary>
        public Vector2 CellSize
        {
            get
            {
                return _cellSize;
            }
            set
            {
                _cellSize = value;
            }
        }

        /// <summary>
        /// Reference size for the background and gradient elements, applied the same way as
        /// CellSize.
        /// </summary>
        public Vector2 BoardSize
        {
            get
            {
                return _boardSize;
            }
            set
            {
                _boardSize = value;
            }
        }

        public int SpecialLayer
        {
            get
            {
                return _specialLayer;
            }
            set
            {
                _specialLayer = value;
            }
        }

        public Color SpecialBlendColor
        {
            get
            {
                return _specialBlendColor;
            }
            set
            {
                _specialBlendColor = value;
            }
        }

        /// <summary>
        /// Expands a rectangle held as two corners, Pos0 the minimum and Pos1 the maximum, into
        /// four corners: minimum, minimum x with maximum y, maximum, then maximum x with minimum y;
        /// UVs get the same treatment. Pos0 (0.1, 0.1) and Pos1 (0.9, 0.9) become (0.1, 0.1), (0.1,
        /// 0.9), (0.9, 0.9), (0.9, 0.1).
        /// </summary>
        private void RectToQuad(BoardElementDrawInfo info)
        {
            // Pos2 must copy the maximum corner before Pos1 is overwritten.
            info.Pos2 = info.Pos1;
            info.Pos1 = new Vector2(info.Pos0.x, info.Pos2.y);
            info.Pos3 = new Vector2(info.Pos2.x, info.Pos0.y);
            info.UV2 = info.UV1;
            info.UV1 = new Vector2(info.UV0.x, info.UV2.y);
            info.UV3 = new Vector2(info.UV2.x, info.UV0.y);
        }

        /// <summary>
        /// Returns draw data for every element of one cell type in one language, ordered by Index
        /// and paired with it, so a cell can be layered from several tiles; elements sharing an
        /// Index all stay in the list. TileId is compared with Equals, so each element's TileId
        /// must be non-null.
        /// </summary>
        public virtual List<KeyValuePair<int, BoardElementDrawInfo>> GetCellDrawInfo(
            cyteria.bellevo.framework.LangID language, SquareType type, Vector2? cellSize = null)
		{
            // Language 2 and type 3 give "cell2030".
            var tileId = string.Format(_boardCellNamePattern, (int)language, (int)type);
            var elements = BoardElements.FindAll((element => element.TileId.Equals(tileId)));
            elements.Sort(new BoardElementIndexComparer());

		    var result = new List<KeyValuePair<int, BoardElementDrawInfo>>();
            foreach (var boardElement in elements)
			{
                var info = GetBoardDrawInfo(boardElement, _cellSize, cellSize);
                result.Add(new KeyValuePair<int, BoardElementDrawInfo>(boardElement.Index, info));
			}
		    return result;
		}

        /// <summary>
        /// Maps each special element's Index to its draw data, normalised against CellSize like
        /// cells; if two special elements share an Index, the later one in BoardElements wins.
        /// </summary>
        public Dictionary<int, BoardElementDrawInfo> GetSpecialDrawInfo(Vector2? cellSize = null)
        {
            var dictionary = new Dictionary<int, BoardElementDrawInfo>();
            var items = BoardElements.FindAll((element => element.TileId.Equals(_boardSpecialName)));
            foreach (var element in items)
            {
                dictionary[element.Index] = GetBoardDrawInfo(element, _cellSize, cellSize);
            }

            return dictionary;
        }

        /// <summary>
        /// Shared geometry step: null for a null element, otherwise UVs from the atlas, positions
        /// relative to baseElementSize (or the element's own Size when that is zero), optionally
        /// multiplied by elementSize, then four corners.
        /// </summary>
        private BoardElementDrawInfo GetBoardDrawInfo(
            BoardElement element, Vector2 baseElementSize, Vector2? elementSize = null)
        {
            if (element != null)
            {
                var result = new BoardElementDrawInfo();
                if (_texture != null)
                {
                    // TileRect is in pixels with y measured downward while v runs upward, hence 1
                    // minus the y bounds: on a 512x512 texture a rect from (0, 0) to (64, 64)
                    // gives UV0 (0, 0.875) and UV1 (0.125, 1). Without a texture the UVs are left
                    // as constructed.
                    result.UV0 = new Vector2(element.TileRect.xMin / _texture.width,
                        1f - element.TileRect.yMax / _texture.height);
                    result.UV1 = new Vector2(element.TileRect.xMax / _texture.width,
                        1f - element.TileRect.yMin / _texture.height);
                }

                var rectOffset = element.Offset;
                var rectSize = element.Size;
                // Centres the element in the reference box on top of its own Offset: with a
                // 100x100 cell, an 80x80 Size and zero Offset, rectOffset becomes (10, 10) and
                // positions are measured in whole cells.
                if (baseElementSize != Vector2.zero)
                {
                    rectOffset += new Vector2(0.5f * (baseElementSize.x - element.Size.x),
                        0.5f * (baseElementSize.y - element.Size.y));
                    rectSize = baseElementSize;
                }

                // Y is flipped to grow upward: with an 80x80 TileRect in the example, Pos0 is
                // (0.1, (100 - 80 - 10) / 100) = (0.1, 0.1) and Pos1 is (0.9, 0.9).
                result.Pos0 = new Vector2(rectOffset.x / rectSize.x,
                    (rectSize.y - element.TileRect.height - rectOffset.y) / rectSize.y);
                result.Pos1 = result.Pos0
                              + new Vector2(element.TileRect.width / rectSize.x, element.TileRect.height / rectSize.y);

                // Scaling comes before RectToQuad so all four corners inherit it; with a 50x50
                // size the example spans (5, 5) to (45, 45).
                if (elementSize != null)
                {
                    result.Pos0.Scale(elementSize.Value);
                    result.Pos1.Scale(elementSize.Value);
                }

                RectToQuad(result);

                return result;
            }

            return null;
        }

        public virtual BoardElementDrawInfo GetBackgroundDrawInfo(Vector2? boardSize = null)
        {
            // First element named background, sized against BoardSize and optionally scaled; null
            // when there is none.
            var backgroundElement = BoardElements.Find((element => element.TileId.Equals(_boardBackgroundName)));
            return GetBoardDrawInfo(backgroundElement, _boardSize, boardSize);
        }

        public virtual BoardElementDrawInfo GetGradientDrawInfo()
        {
            // No scale argument is passed here, so positions stay in board units.
            var gradientElement = BoardElements.Find((element => element.TileId.Equals(_boardGradientName)));
            return GetBoardDrawInfo(gradientElement, _boardSize);
        }

        private void Swap<T>(ref T a, ref T b)
        {
            var c = a;
            a = b;
            b = c;
        }

        /// <summary>
        /// Builds one arrow quad in cell units like GetBoardDrawInfo, always against the stored
        /// CellSize, then moves it into a neighbouring cell: for a tile inside the cell, top and
        /// right end up between 1 and 2, bottom and left between -1 and 0.
        /// </summary>
        private BoardElementDrawInfo AddArrow(BoardElement arrow, ArrowOrientation orienation)
        {
            var result = new BoardElementDrawInfo();

            var rectOffset = arrow.Offset;
            var rectSize = arrow.Size;
            if (_cellSize != Vector2.zero)
            {
                rectOffset += new Vector2(0.5f * (_cellSize.x - arrow.Size.x), 0.5f * (_cellSize.y - arrow.Size.y));
                rectSize = _cellSize;
            }

            if (_texture != null)
            {
                result.UV0 = new Vector2(arrow.TileRect.xMin / _texture.width,
                    1f - arrow.TileRect.yMax / _texture.height);
                result.UV1 = new Vector2(arrow.TileRect.xMax / _texture.width,
                    1f - arrow.TileRect.yMin / _texture.height);
            }

            result.Pos0 = new Vector2(rectOffset.x / rectSize.x,
                (rectSize.y - arrow.TileRect.height - rectOffset.y) / rectSize.y);
            result.Pos1 = result.Pos0
                          + new Vector2(arrow.TileRect.width / rectSize.x, arrow.TileRect.height / rectSize.y);

            RectToQuad(result);

            switch (orienation)
            {
                // Mirrors about y = 1, then swaps axes: (0.1, 0.1) goes to (0.1, 1.9) and then
                // (1.9, 0.1).
                case ArrowOrientation.right:
                {
                    result.Pos0.y = 2.0f - result.Pos0.y;
                    result.Pos1.y = 2.0f - result.Pos1.y;
                    result.Pos2.y = 2.0f - result.Pos2.y;
                    result.Pos3.y = 2.0f - result.Pos3.y;

                    Swap(ref result.Pos0.x, ref result.Pos0.y);
                    Swap(ref result.Pos1.x, ref result.Pos1.y);
                    Swap(ref result.Pos2.x, ref result.Pos2.y);
                    Swap(ref result.Pos3.x, ref result.Pos3.y);

                    // Corners and UVs are swapped in the same pairs, so each corner keeps its
                    // texture coordinate while the corner sequence is reversed.
                    Swap(ref result.Pos0, ref result.Pos3);
                    Swap(ref result.Pos1, ref result.Pos2);

                    Swap(ref result.UV0, ref result.UV3);
                    Swap(ref result.UV1, ref result.UV2);
                }
                    break;

                // Mirroring about y = 1 flips the tile into the cell above: (0.1, 0.1) becomes
                // (0.1, 1.9).
                case ArrowOrientation.top:
                {
                    result.Pos0.y = 2.0f - result.Pos0.y;
                    result.Pos1.y = 2.0f - result.Pos1.y;
                    result.Pos2.y = 2.0f - result.Pos2.y;
                    result.Pos3.y = 2.0f - result.Pos3.y;
                }
                    break;

                // Shift down one cell, then swap axes: (0.1, 0.1) becomes (0.1, -0.9) and then
                // (-0.9, 0.1).
                case ArrowOrientation.left:
                {
                    result.Pos0.y -= 1.0f;
                    result.Pos1.y -= 1.0f;
                    result.Pos2.y -= 1.0f;
                    result.Pos3.y -= 1.0f;

                    Swap(ref result.Pos0.x, ref result.Pos0.y);
                    Swap(ref result.Pos1.x, ref result.Pos1.y);
                    Swap(ref result.Pos2.x, ref result.Pos2.y);
                    Swap(ref result.Pos3.x, ref result.Pos3.y);
                }
                    break;

                // Plain shift into the cell below with no mirroring: (0.1, 0.1) becomes (0.1,
                // -0.9).
                case ArrowOrientation.bottom:
                {
                    result.Pos0.y -= 1.0f;
                    result.Pos1.y -= 1.0f;
                    result.Pos2.y -= 1.0f;
                    result.Pos3.y -= 1.0f;
                }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Multiplies the four corners in place, leaving UVs untouched; a null info is ignored.
        /// </summary>
        private void Scale(BoardElementDrawInfo info, Vector2 scale)
        {
            if (info != null)
            {
                info.Pos0.Scale(scale);
                info.Pos1.Scale(scale);
                info.Pos2.Scale(scale);
                info.Pos3.Scale(scale);
            }
        }

        /// <summary>
        /// Returns the arrow tile for the given type placed on all four sides of a cell, each
        /// optionally scaled to cellSize; null when no matching arrow element exists.
        /// </summary>
        public virtual BoardArrowDrawInfo GetArrowDrawInfo(SquareType type, Vector2? cellSize = null)
        {
            var tileId = string.Format(_boardArrowNamePattern, (int)type);
            var element = BoardElements.Find((tile => tile.TileId.Equals(tileId)));
            if (element != null)
			{
                var info = new BoardArrowDrawInfo();
			    info.Left = AddArrow(element, ArrowOrientation.left);
			    info.Top = AddArrow(element, ArrowOrientation.top);
			    info.Right = AddArrow(element, ArrowOrientation.right);
			    info.Bottom = AddArrow(element, ArrowOrientation.bottom);

                if (cellSize != null)
                {
                    Scale(info.Left, cellSize.Value);
                    Scale(info.Top, cellSize.Value);
                    Scale(info.Right, cellSize.Value);
                    Scale(info.Bottom, cellSize.Value);
                }

			    return info;
			}

            return null;
        }

        // ReSharper disable InconsistentNaming
        private const string _boardCellNamePattern = "cell{0}0{1}0";
        /// <summary>
        /// Filled with the SquareType number, so type 5 gives "arrow0050".
        /// </summary>
        private const string _boardArrowNamePattern = "arrow00{0}0";
        private const string _boardSpecialName = "special";
        private const string _boardBackgroundName = "background";
        private const string _boardGradientName = "gradient";
        // ReSharper restore InconsistentNaming

        private enum ArrowOrientation
        {
            // ReSharper disable InconsistentNaming
            left,
            top,
            right,
            bottom
            // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// Orders elements by ascending Index.
        /// </summary>
        private class BoardElementIndexComparer : IComparer<BoardElement>
        {
            public int Compare(BoardElement x, BoardElement y)
            {
                return x.Index.CompareTo(y.Index);
            }
        }
    }
}
