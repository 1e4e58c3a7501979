/*
 * Draws a word as a row of square letter tiles inside its RectTransform, using the quads supplied
 * by the current theme's tile style, and places a points bubble over a tile slot. Property setters
 * only raise a flag. Update applies that flag once per frame through UpdateInfo, which moves the
 * bubble and marks the graphic dirty so Unity rebuilds the mesh through OnPopulateMesh. OnEnable
 * and OnDisable register and unregister with the theme manager, so a theme change swaps the style
 * and redraws. Words longer than the length limit are cut and followed by an ellipsis tile.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;

using Game;
using Utils;
using cyteria.bellevo.framework;

namespace Widgets
{

	[ExecuteInEditMode]
	public class TiledWord : MaskableGraphic, IThemeManagerListener
	{
		public enum Alignment
		{
			Left,
			Right
		}

		[SerializeField]
		TileStyle _tileStyle;
		[SerializeField]
		Alignment _alignment;
		[SerializeField]
		string _word;
		[SerializeField]
		int _points;
		[SerializeField]
		bool _isMine;
		[SerializeField]
		int _spacing;
	    [SerializeField]
	    Vector2 _padding = Vector2.zero;

		/// <summary>
		/// Set by every property setter and cleared in Update, so several changes in one frame
		/// cause a single refresh.
		/// </summary>
		bool   _updated;

		[SerializeField]
		UIBubblePoints _scoreBubble;

        /// <summary>
        /// Maximum number of lettered tiles; zero or less disables the limit.
        /// </summary>
        [SerializeField]
		int _wordLengthLimit = 8;

        public string Word
        {
            get
            {
                return _word;
            }
            set  
            {
                _word = value;
                _updated = true;
            }
        }

	    public int Points
	    {
	        get
	        {
	            return _points;
	        }
	        set
	        {
	            _points  = value;
				_updated = true;
	        }
	    }

	    public bool IsMine
	    {
	        get
	        {
	            return _isMine;
	        }

	        set
	        {
				_isMine = value;
				_updated = true;

	        }
	    }

	    public Alignment TileAlignment
	    {
	        get
	        {
	            return _alignment;
	        }
	        set
	        {
				_alignment = value;
				_updated = true;
	        }
	    }

		public void UpdateInfo()
		{
			// Without a bubble this returns before SetAllDirty, so no mesh rebuild is requested
			// from here.
			if(_scoreBubble == null)
				return;

			if (!string.IsNullOrEmpty(_word) && Points > 0)
			{
				float k;
                // The bubble slot is computed from the letter count capped at the limit. It is
                // scaled by the same k factor that shrinks the tiles.
                int   wordLength = _wordLengthLimit > 0 && _wordLengthLimit < _word.Length ? _wordLengthLimit : _word.Length;
				var   pos = GetLetterRect(GetDrawRect(), wordLength, wordLength - 1, out k).center;

				_scoreBubble.RectTransform.localPosition = pos;
				_scoreBubble.RectTransform.localScale    = new Vector3(k, k, k);
				_scoreBubble.Setup(Points, IsMine);
				_scoreBubble.gameObject.SetActive(true);
			}
			else
				_scoreBubble.gameObject.SetActive(false);

			SetAllDirty();
		}

		void Update()
		{
			// ExecuteInEditMode makes this run in the editor as well.
			if(_updated)
			{
				_updated = false;
				UpdateInfo();
			}
		}

	    public void ThemeChanged(Theme newTheme)
	    {
	        _tileStyle = newTheme.TileStyle;
	        SetAllDirty();
	    }

	    protected override void OnEnable()
	    {
	        base.OnEnable();
	        ThemeManager tm = Singleton<ThemeManager>.Instance;
	        if (tm != null)
	        {
	            tm.AddListener(this);
	        }
			UpdateInfo();
	    }

	    protected override void OnDisable()
	    {
	        ThemeManager tm = Singleton<ThemeManager>.Instance;
	        if (tm != null)
	        {
	            tm.RemoveListener(this);
	        }
	        base.OnDisable();
	    }

		public override Texture mainTexture
		{
			get
			{
				// Falls back to the white texture when no style is assigned.
				return _tileStyle == null ? s_WhiteTexture : _tileStyle.Texture;
			}
		}

		void FillVBO(List<UIVertex> vbo)
		{
			// Without a tile style nothing is drawn. The drawing helpers below use _tileStyle
			// without their own null check, so they rely on this guard.
			if (_tileStyle != null)
			{
				Draw(vbo);
			}
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
		    var vbo = new List<UIVertex>();
		    FillVBO(vbo);
		    vh.Clear();

		    var v = new UIVertex[4];
		    // Every draw helper appends exactly four vertices per quad through AddQuad, so the
		    // list is read back in groups of four.
		    for (int i = 0; i < vbo.Count; i += 4)
		    {
		        vbo.CopyTo(i, v, 0, 4);
		        vh.AddUIVertexQuad(v);
		    }
		}

		Rect GetDrawRect()
		{
			return rectTransform.rect;
		}

		Rect GetLetterRect(Rect drawRect, int wordLength, int index, out float k)
		{
			Rect r = drawRect;
			float tileSide = r.height - 2 * _padding.y;
			// k shrinks the whole row when it would be wider than the rect. For example, height
			// 50, padding (5,5), spacing 4 and 5 tiles give tileSide 40 and a needed width of 10 +
			// 5*44 - 4 = 226; a width of 113 gives k = 0.5. It is capped at 1, so tiles never grow
			// past the height minus vertical padding.
			k = System.Math.Min(r.width.Abs() / (2 * _padding.x + wordLength * (tileSide + _spacing) - _spacing), 1);
			tileSide *= k;
			// Vertical padding is recomputed to centre the shrunk tile: with height 50 and
			// tileSide 20 it is 15 on each side.
			Vector2 padding = new Vector2(_padding.x * k, (r.height - tileSide) * 0.5f);
			float spacing = _spacing * k;
			if (_alignment == Alignment.Left)
			{
				float yMin = r.yMin + padding.y;
				// Continuing the example, index 2 starts at xMin + 2.5 + 2*22 = xMin + 46.5.
				float xMin = r.xMin + padding.x + index * (tileSide + spacing);
				
				r = new Rect(xMin, yMin, tileSide, tileSide);
			}
			else if (_alignment == Alignment.Right)
			{
				float yMin = r.yMin + padding.y;
				// Right alignment counts slots back from the right edge, so the last index sits
				// against xMax minus the horizontal padding.
				float xMax = r.xMax - (padding.x + tileSide + (wordLength - 1 - index) * (tileSide + spacing));
				r = new Rect(xMax, yMin, tileSide, tileSide);
			}
			// Any other alignment value returns the whole draw rect.
			return r;
		}

		void Draw(List<UIVertex> vbo)
		{
			if (!string.IsNullOrEmpty(_word))
			{
				Rect drawRect = GetDrawRect();
				float k;
				
				int wordLimitLength = _wordLengthLimit > 0 && _wordLengthLimit < _word.Length ? _wordLengthLimit : _word.Length;
				// When the word is cut, the layout reserves one more slot than the letters drawn.
				// A 10-letter word with limit 8 draws 8 letters laid out as 9 slots, with the
				// ellipsis in slot 8.
				int wordLength      = _wordLengthLimit > 0 && _wordLengthLimit < _word.Length ? wordLimitLength + 1 : wordLimitLength;

				for (int i = 0; i < wordLimitLength; ++i)
				{
					DrawSingleLetter(GetLetterRect(drawRect, wordLength, i, out k), _word[i], vbo);
				}

				if (wordLength != wordLimitLength)
				{
					DrawEllipsis(GetLetterRect(drawRect, wordLength, wordLength - 1, out k), vbo);
				}
			}
		}

		void DrawSingleLetter(Rect rect, char c, List<UIVertex> vbo)
		{
			// The background goes first so the letter quad lands on top of the tile.
			DrawBackground(rect, vbo);
			DrawLetter(rect, vbo, c);
		}

		void DrawEllipsis(Rect drawingRect, List<UIVertex> vbo)
        {
            DrawBackground(drawingRect, vbo);

		    // A null result here leaves only the tile background in the ellipsis slot.
		    TileElementDrawInfo letterInfo = _tileStyle.GetTileElementDrawInfo(TileElementKind.Unknown, 175, new Vector2(drawingRect.width, drawingRect.height));
            if (letterInfo != null)
            {
                UIVertex v = UIVertex.simpleVert;
                v.color = color;
                // Pos0 and Pos1 are offsets from the rect's lower-left corner.
                AddQuad(vbo, v, drawingRect.min + letterInfo.Pos0, drawingRect.min + letterInfo.Pos1, letterInfo.UV0, letterInfo.UV1);
            }
        }

        void DrawBackground(Rect drawingRect, List<UIVertex> vbo)
		{
            TileElementDrawInfo letterInfo = _tileStyle.GetBackgroundDrawInfo(TileBackgroundType.Standard, new Vector2(drawingRect.width, drawingRect.height));
			if (letterInfo != null)
			{
                UIVertex v = UIVertex.simpleVert;
                v.color = color;
                AddQuad(vbo, v, drawingRect.min + letterInfo.Pos0, drawingRect.min + letterInfo.Pos1, letterInfo.UV0, letterInfo.UV1);
            }
		}

		void DrawLetter(Rect drawingRect, List<UIVertex> vbo, char c)
		{
            TileElementDrawInfo letterInfo = _tileStyle.GetLetterDrawInfo(c, false, new Vector2(drawingRect.width, drawingRect.height));
            if (letterInfo != null)
            {
                UIVertex v = UIVertex.simpleVert;
                v.color = color;
                AddQuad(vbo, v, drawingRect.min + letterInfo.Pos0, drawingRect.min + letterInfo.Pos1, letterInfo.UV0, letterInfo.UV1);
            }
        }

        void AddQuad(List<UIVertex> vbo, UIVertex v, Vector2 posMin, Vector2 posMax, Vector2 uvMin, Vector2 uvMax)
        {
            // Corners are added lower-left, upper-left, upper-right, lower-right, each with the
            // matching UV corner; OnPopulateMesh depends on these groups of four.
            v.position = new Vector3(posMin.x, posMin.y, 0f);
            v.uv0 = new Vector2(uvMin.x, uvMin.y);
            vbo.Add(v);

            v.position = new Vector3(posMin.x, posMax.y, 0f);
            v.uv0 = new Vector2(uvMin.x, uvMax.y);
            vbo.Add(v);

            v.position = new Vector3(posMax.x, posMax.y, 0f);
            v.uv0 = new Vector2(uvMax.x, uvMax.y);
            vbo.Add(v);

            v.position = new Vector3(posMax.x, posMin.y, 0f);
            v.uv0 = new Vector2(uvMax.x, uvMin.y);
            vbo.Add(v);
        }
	}
}
