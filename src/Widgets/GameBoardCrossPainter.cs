/*
 * Covers its rect with BlackColor except a cross through the board's central tile, whose arms fade
 * from black near the board edges to transparent at the tile. FillVBO reads three rects: this
 * graphic's rect, the board widget's rect and a tile-sized rect at the board center. It adds
 * trapezoids between the draw rect and the board, then twelve rects that tile the board around the
 * tile. The last drawn rects are cached, and Update rebuilds the mesh when either rect changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
	public class GameBoardCrossPainter : MaskableGraphic
	{
		public GameBoardCrossPainter()
			: base()
		{
		}

		public RectTransform BoardWidget;
		/// <summary>
		/// These are the rects used for the last mesh; Update compares against them.
		/// </summary>
		[System.NonSerialized]
		private Rect _boardRect;
		[System.NonSerialized]
		private Rect _drawRect;

		Color _blackColor;

		public Color BlackColor
		{
			get
			{
				return _blackColor;
			}
			set
			{
				// Marks the graphic dirty on every set, even when the color is unchanged.
				_blackColor = value;
				SetAllDirty();
			}
		}
		private enum GradientDirection
		{
			topToBottom,
			bottomToTop,
			leftToRight,
			rightToLeft
		}

		/// <summary>
		/// These are plain fields, so changing them alone does not rebuild the mesh; Update
		/// compares only the draw and board rects.
		/// </summary>
		public Vector2 TileSize;
		public float horizontalOffset;
		public float verticalOffset;

		public override Texture mainTexture
		{
			// Vertices carry no UVs of their own, so a white texture leaves the vertex colors as
			// the output.
			get { return s_WhiteTexture; }
		}

		Rect GetBoardRect()
		{
			if (BoardWidget != null)
			{
				return rectTransform.GetTransformedLocalRect(BoardWidget);
			}
			// With no BoardWidget, the board rect is an empty rect at the origin.
			return new Rect();
		}

		Rect GetCenterRect()
		{
			Rect boardRect = BoardWidget != null ? rectTransform.GetTransformedLocalRect(BoardWidget) : new Rect();

			// Example: TileSize (40, 40) with board scale 1.5 and a board centered at (0, 0) gives
			// a 60x60 rect spanning -30..30 on both axes.
			Vector2 tileSize = new Vector2(TileSize.x * BoardWidget.localScale.x, TileSize.y * BoardWidget.localScale.y);

			return new Rect(boardRect.center.x - tileSize.x / 2.0f, boardRect.center.y - tileSize.y / 2.0f, tileSize.x, tileSize.y);
		}

		Rect GetDrawRect()
		{
			return rectTransform.rect;
		}

		void AddVertex(System.Collections.Generic.List<UIVertex> vbo, Vector2 pos, Color color)
		{
			UIVertex v = UIVertex.simpleVert;
			v.color = color;
			v.position = pos;
			vbo.Add(v);
		}
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			var vbo = new System.Collections.Generic.List<UIVertex>();
			FillVBO(vbo);
			vh.Clear();
			var quad = new UIVertex[4];

			for (int i = 0; i < vbo.Count; i += 4)
			{
				vbo.CopyTo(i, quad, 0, 4);
				vh.AddUIVertexQuad(quad);
			}
		}

		private void FillVBO(System.Collections.Generic.List<UIVertex> vbo)
		{
			Rect drawRect = GetDrawRect();
			Rect boardRect = GetBoardRect();
			Rect centerRect = GetCenterRect();

            
			// Each of these four blocks fills a trapezoid between one draw-rect edge and the
			// matching board edge, with the board side clamped to the draw rect. A block is
			// skipped when the center tile extends past that draw edge by more than Mathf.Epsilon.
			if (centerRect.yMax-drawRect.yMax <= Mathf.Epsilon)
			{
				AddVertex(vbo, new Vector2(drawRect.xMax, drawRect.yMax), BlackColor);
				AddVertex(vbo, new Vector2(drawRect.xMin, drawRect.yMax), BlackColor);
				AddVertex(vbo, new Vector2(Mathf.Max(drawRect.xMin, boardRect.xMin), boardRect.yMax), BlackColor);
				AddVertex(vbo, new Vector2(Mathf.Min(drawRect.xMax, boardRect.xMax), boardRect.yMax), BlackColor);
			}

			if (drawRect.yMin-centerRect.yMin <= Mathf.Epsilon)
			{
				AddVertex(vbo, new Vector2(drawRect.xMin, drawRect.yMin), BlackColor);
				AddVertex(vbo, new Vector2(drawRect.xMax, drawRect.yMin), BlackColor);
				AddVertex(vbo, new Vector2(Mathf.Min(drawRect.xMax, boardRect.xMax), boardRect.yMin), BlackColor);
				AddVertex(vbo, new Vector2(Mathf.Max(drawRect.xMin, boardRect.xMin), boardRect.yMin), BlackColor);
			}

			if (drawRect.xMin-centerRect.xMin <= Mathf.Epsilon)
			{
				AddVertex(vbo, new Vector2(drawRect.xMin, drawRect.yMax), BlackColor);
				AddVertex(vbo, new Vector2(drawRect.xMin, drawRect.yMin), BlackColor);
				AddVertex(vbo, new Vector2(boardRect.xMin, Mathf.Max(drawRect.yMin, boardRect.yMin)), BlackColor);
				AddVertex(vbo, new Vector2(boardRect.xMin, Mathf.Min(drawRect.yMax, boardRect.yMax)), BlackColor);
			}

			if (centerRect.xMax-drawRect.xMax <= Mathf.Epsilon)
			{
				AddVertex(vbo, new Vector2(drawRect.xMax, drawRect.yMin), BlackColor);
				AddVertex(vbo, new Vector2(drawRect.xMax, drawRect.yMax), BlackColor);
				AddVertex(vbo, new Vector2(boardRect.xMax, Mathf.Min(drawRect.yMax, boardRect.yMax)), BlackColor);
				AddVertex(vbo, new Vector2(boardRect.xMax, Mathf.Max(drawRect.yMin, boardRect.yMin)), BlackColor);
			}

			// Twelve rects go clockwise from the top-left. Each arm has a solid strip of the
			// offset width at the board edge, followed by a gradient running to the tile, and the
			// tile itself stays empty. The two y edges are passed in either order.
			AddRect(vbo, boardRect.xMin, centerRect.xMin, centerRect.yMax, boardRect.yMax, BlackColor);
			AddRect(vbo, centerRect.xMin, centerRect.xMax, boardRect.yMax, boardRect.yMax - verticalOffset, BlackColor);
			AddRectWithGradient(vbo, centerRect.xMin, centerRect.xMax, boardRect.yMax - verticalOffset, centerRect.yMax, BlackColor, Color.clear, GradientDirection.topToBottom);
			AddRect(vbo, centerRect.xMax, boardRect.xMax, boardRect.yMax, centerRect.yMax, BlackColor);
			AddRect(vbo, boardRect.xMax - horizontalOffset, boardRect.xMax, centerRect.yMax, centerRect.yMin, BlackColor);
			AddRectWithGradient(vbo, centerRect.xMax, boardRect.xMax - horizontalOffset, centerRect.yMax, centerRect.yMin, BlackColor, Color.clear, GradientDirection.rightToLeft);
			AddRect(vbo, centerRect.xMax, boardRect.xMax, centerRect.yMin, boardRect.yMin, BlackColor);
			AddRect(vbo, centerRect.xMin, centerRect.xMax, boardRect.yMin + verticalOffset, boardRect.yMin, BlackColor);
			AddRectWithGradient(vbo, centerRect.xMin, centerRect.xMax, centerRect.yMin, boardRect.yMin + verticalOffset, BlackColor, Color.clear, GradientDirection.bottomToTop);
			AddRect(vbo, Mathf.Max(drawRect.xMin, boardRect.xMin), centerRect.xMin, boardRect.yMin, centerRect.yMin, BlackColor);
			AddRect(vbo, boardRect.xMin, boardRect.xMin + horizontalOffset, centerRect.yMax, centerRect.yMin, BlackColor);
			AddRectWithGradient(vbo, boardRect.xMin + horizontalOffset, centerRect.xMin, centerRect.yMax, centerRect.yMin, BlackColor, Color.clear, GradientDirection.leftToRight);
			_drawRect = drawRect;
			_boardRect = boardRect;
		}
		void AddRect(System.Collections.Generic.List<UIVertex> vbo, float left, float right, float top, float bottom, Color color)
		{
			AddVertex(vbo, new Vector2(left, bottom), color);
			AddVertex(vbo, new Vector2(left, top), color);
			AddVertex(vbo, new Vector2(right, top), color);
			AddVertex(vbo, new Vector2(right, bottom), color);
		}
		/// <summary>
		/// Vertices run bottom-left, top-left, top-right, bottom-right, so each direction gives
		/// colorStart to the side it names first. Every call passes black as start and clear as
		/// end, so each arm is black at the board edge and transparent at the tile.
		/// </summary>
		void AddRectWithGradient(System.Collections.Generic.List<UIVertex> vbo, float left, float right, float top, float bottom, Color colorStart, Color colorEnd, GradientDirection direction)
		{
			var colors = new Color[4];

			switch (direction)
			{
			case GradientDirection.topToBottom:
				colors[0] = colorEnd;
				colors[1] = colorStart;
				colors[2] = colorStart;
				colors[3] = colorEnd;
				break;
			case GradientDirection.rightToLeft:
				colors[0] = colorEnd;
				colors[1] = colorEnd;
				colors[2] = colorStart;
				colors[3] = colorStart;
				break;
			case GradientDirection.bottomToTop:
				colors[0] = colorStart;
				colors[1] = colorEnd;
				colors[2] = colorEnd;
				colors[3] = colorStart;
				break;
			case GradientDirection.leftToRight:
				colors[0] = colorStart;
				colors[1] = colorStart;
				colors[2] = colorEnd;
				colors[3] = colorEnd;
				break;
			}

			AddVertex(vbo, new Vector2(left, bottom), colors[0]);
			AddVertex(vbo, new Vector2(left, top), colors[1]);
			AddVertex(vbo, new Vector2(right, top), colors[2]);
			AddVertex(vbo, new Vector2(right, bottom), colors[3]);
		}
		protected override void OnEnable()
		{
			base.OnEnable();
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			SetAllDirty();
		}
		protected virtual void Update()
		{
			Rect drawRect = GetDrawRect();
			Rect boardRect = GetBoardRect();

			// The mesh depends on both rects, so a change in either one triggers a full rebuild.
			if (drawRect != _drawRect || boardRect != _boardRect)
			{
				SetAllDirty();
			}
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}
    }
}
