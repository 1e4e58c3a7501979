/*
 * Draws a horizontal progress bar as a nine-sliced sprite mesh. A full-width background layer is
 * drawn first, then a fill layer whose width is Progress times the rect width, tinted with the
 * alert or normal colour. The progress, alert and sprite setters mark the graphic dirty, so Unity
 * calls OnPopulateMesh, which collects quads from Draw. Sprite borders and padding are converted
 * from sprite pixels to local units and shrunk when they do not fit the rect. The fill layer is
 * cut at the fill width inside whichever slice column that width falls in.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Sprites;
using Utils;

namespace Widgets
{
	public class Timerbar : MaskableGraphic
	{
		[SerializeField]
		Sprite _sprite;
		[SerializeField]
		bool _alert;
		[SerializeField]
		float _progress;
		[SerializeField]
		Color _bkgColor = Color.cyan;
		[SerializeField]
		Color _normalColor = Color.green;
		[SerializeField]
		Color _alertColor = Color.red;

		public Sprite Sprite
		{
			get
			{
				return _sprite;
			}
			set 
			{
				// Marks dirty only when SetClass reports that the reference changed.
				if (SetPropertyUtility.SetClass (ref _sprite, value)) {
					SetAllDirty ();

				}
			}
		}

		public bool HasBorder
		{
			get
			{
				if (Sprite != null)
				{
					var v = Sprite.border;
					// True if any of the four border sizes is nonzero.
					return v.sqrMagnitude > 0f;
				}
				return false;
			}
		}

		public float PixelsPerUnit
		{
			get
			{
				// Ratio of the sprite's to the canvas reference pixels per unit, each defaulting
				// to 100. For example, a 200 ppu sprite on a 100 canvas gives 2, which halves
				// border sizes in local units.
				float spritePixelsPerUnit = 100;
				if (Sprite)
					spritePixelsPerUnit = _sprite.pixelsPerUnit;

				float referencePixelsPerUnit = 100;
				if (canvas)
					referencePixelsPerUnit = canvas.referencePixelsPerUnit;

				return spritePixelsPerUnit / referencePixelsPerUnit;
			}
		}

		public float Progress
		{
			get
			{
				return _progress;
			}

			set
			{
				_progress = value;
				SetAllDirty();
			}
		}

		public bool Alert
		{
			get
			{
				return _alert;
			}

			set
			{
				_alert = value;
				SetAllDirty();
			}
		}

		public override Texture mainTexture
		{
			get
			{
				return Sprite == null ? s_WhiteTexture : Sprite.texture;
			}
		}

		void FillVBO(List<UIVertex> vbo)
		{
			Draw(vbo);
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			var vbo = new List<UIVertex>();
			FillVBO(vbo);
			vh.Clear();

			var v = new UIVertex[4];
			// Read back four vertices at a time, matching AddQuad.
			for (int i = 0; i < vbo.Count; i += 4)
			{
				vbo.CopyTo(i, v, 0, 4);
				vh.AddUIVertexQuad(v);
			}		
		}

		void Draw(List<UIVertex> vbo)
		{
			// The background is drawn first so the fill quads cover it; a fill of 1 spans the full
			// width.
			GenerateSlicedSprite (vbo, _bkgColor, 1);
			if (_alert)
				GenerateSlicedSprite (vbo, _alertColor, _progress);
			else
				GenerateSlicedSprite (vbo, _normalColor, _progress);
		}

		Vector4 GetAdjustedBorders(Vector4 border, Rect rect)
		{
			// Per axis, scales a border pair down proportionally when the two sizes together
			// exceed the rect. For example, width 30 with left and right borders of 20 each gives
			// ratio 0.75, so both become 15. Zero pairs are skipped so there is no division by
			// zero.
			for (int axis = 0; axis <= 1; axis++)
			{
				float combinedBorders = border[axis] + border[axis + 2];
				if (rect.size[axis] < combinedBorders && combinedBorders != 0)
				{
					float borderScaleRatio = rect.size[axis] / combinedBorders;
					border[axis]     *= borderScaleRatio;
					border[axis + 2] *= borderScaleRatio;
				}
			}
			return border;
		}

		void GenerateSlicedSprite(List<UIVertex> vbo, Color elementColor, float fill)
		{
			Rect outer = GetPixelAdjustedRect();
			var full = outer.width;
			// adjusted is the fill width in local units; values under 0.01 draw nothing, so zero
			// progress hides the fill layer.
			var adjusted = full * fill;
			
			//enforce the min width. 
			if(adjusted < 0.01f)
				return;

			// Clamping happens after adjusted is computed. A progress above 1 makes adjusted
			// exceed the bar, none of the cut branches below applies, and all three columns draw
			// at full width.
			fill = Mathf.Min(fill, 1.0f);

			Vector4 uv, inner, padding, border;

			if (Sprite != null)
			{
				uv = DataUtility.GetOuterUV(Sprite);
				inner = DataUtility.GetInnerUV(Sprite);

				padding = DataUtility.GetPadding(Sprite);
                border  = Sprite.border;
			}
			else
			{
				// Without a sprite, all UVs, padding and borders are zero, so only the middle
				// column and row have any size.
				uv = Vector4.zero;
				inner = Vector4.zero;

				padding = Vector4.zero;
				border = Vector4.zero;
			}

			// Convert from pixels to local units by dividing by the pixels per unit
			border = GetAdjustedBorders(border / PixelsPerUnit, outer);
			padding = padding / PixelsPerUnit;

			// positions are calculated based on vertex index: | 0 | 1 | 2 | 3 |.
			Vector2[] p = new Vector2[4];
			Vector2[] uvs = new Vector2[4];

			// position
			p[0] = new Vector2(padding.x, padding.y);
			// p holds the column and row edges in order: padding edge, border edge, border edge,
			// padding edge, measured from the rect's lower-left corner.
			p[3] = new Vector2(outer.width - padding.z, outer.height - padding.w);
			p[1] = new Vector2(border.x, border.y);
			p[2] = new Vector2(outer.width - border.z, outer.height - border.w);

			// texCoord
			uvs[0] = new Vector2(uv.x, uv.y);
			uvs[1] = new Vector2(inner.x, inner.y);
			uvs[2] = new Vector2(inner.z, inner.w);
			uvs[3] = new Vector2(uv.z, uv.w);

			// The fill width sets how many columns are drawn and cuts the last one. For example,
			// width 200, borders 10 and progress 0.5 give adjusted 100, which lies between p[1].x
			// = 10 and p[2].x = 190, so two columns are drawn and the middle one ends at 100. The
			// cut column's right UV is remapped by Map from the column's position range onto its
			// UV range.
			int horzCount = 3;

			if (adjusted < p[1].x)
			{
				horzCount = 1;
				uvs[1].x = adjusted.Map(p[0].x, p[1].x, uvs[0].x, uvs[1].x);
				p[1].x = adjusted;
			}
			else if (adjusted < p[2].x)
			{
				horzCount = 2;
				uvs[2].x = adjusted.Map(p[1].x, p[2].x, uvs[1].x, uvs[2].x);
				p[2].x = adjusted;
			}
			else if (adjusted < p[3].x)
			{
				horzCount = 3;
				uvs[3].x = adjusted.Map(p[2].x, p[3].x, uvs[2].x, uvs[3].x);
				p[3].x = adjusted;
			}

			// convert from local space to screen space based on rectangle
			for (int i = 0; i < 4; i++)
			{
				// Edges were relative to the rect; adding outer.x and outer.y moves them into the
				// graphic's local space.
				p[i].x += outer.x;
				p[i].y += outer.y;
			}

			UIVertex v = UIVertex.simpleVert;
			// The graphic colour is multiplied by the layer colour, so both tint the sprite.
			v.color = color * elementColor;

			// Each drawn column is paired with all three rows, giving up to nine quads per layer.
			for (int i = 0; i < horzCount; i++)
			{
				int x1 = i + 1;

				for (int j = 0; j < 3; j++)
				{
					int y1 = j + 1;

					AddQuad(vbo, v, new Vector2(p[i].x, p[j].y), new Vector2(p[x1].x, p[y1].y),
						new Vector2(uvs[i].x, uvs[j].y), new Vector2(uvs[x1].x, uvs[y1].y));
				}
			}
		}

		void AddQuad(List<UIVertex> vbo, UIVertex v, Vector2 posMin, Vector2 posMax, Vector2 uvMin, Vector2 uvMax)
		{
			// Corners are added lower-left, upper-left, upper-right, lower-right, matching
			// OnPopulateMesh's groups of four.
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
