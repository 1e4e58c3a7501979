/*
 * Describes an avatar atlas: a texture plus letter and background elements, each with a pixel rect
 * in the texture, a size and an offset. GetLetterDrawInfo and GetBackgroundDrawInfo find an
 * element by index and convert it to a TileElementDrawInfo with UVs and normalized position
 * corners. Those corners are optionally scaled by the caller's cellSize. When no element matches,
 * the result is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Widgets
{
	[Serializable]
	public class AvatarElement
	{
		public int Index;
		public AvatarElementKind Kind;
		public Rect TileRect;
		public Vector2 Size;
		public Vector2 Offset;
	}

	public class AvatarStyle : ScriptableObject
	{
		[SerializeField]
		private Texture2D _texture;

		[SerializeField]
		public List<AvatarElement> Letters;

		[SerializeField]
		public List<AvatarElement> Backgrounds;

		[SerializeField]
		private Vector2 _cellSize = Vector2.zero;

		public Texture2D Texture
		{
			get
			{
				return _texture;
			}
			set {
				_texture = value;
			}
		}

		public Vector2 CellSize
		{
			get { 
				return _cellSize;
			}

			set {
				_cellSize = value;
			}
		}

		private TileElementDrawInfo GetAvatarElementDrawInfo(AvatarElement found, Vector2? cellSize = null)
		{
			if (found != null)
			{
				TileElementDrawInfo result = new TileElementDrawInfo();

				if (_texture != null)
				{
					// Textures uv coordinates
					result.UV0 = new Vector2(found.TileRect.xMin / _texture.width, 1 - found.TileRect.yMax / _texture.height);
					result.UV1 = new Vector2(found.TileRect.xMax / _texture.width, 1 - found.TileRect.yMin / _texture.height);
				}

                Vector2 offset = found.Offset;
                Vector2 size = found.Size;
				if (_cellSize != Vector2.zero)
				{
					// A non-zero _cellSize centres the element and becomes the normalizing box.
					// For a cell of 100 and a Size of 80, the offset grows by 10.
					offset += new Vector2(0.5F * (_cellSize.x - found.Size.x), 0.5F * (_cellSize.y - found.Size.y));
                    size = _cellSize;
				}

				// Rect coordinates.
				result.Pos0 = new Vector2(offset.x / size.x, (size.y - found.TileRect.height - offset.y) / size.y);
				result.Pos1 = result.Pos0 + new Vector2(found.TileRect.width / size.x, found.TileRect.height / size.y);

				if (cellSize != null)
				{
					// Scaling each component multiplies the 0..1 corners by the cell's width and
					// height.
					result.Pos0.Scale(cellSize.Value);
					result.Pos1.Scale(cellSize.Value);
				}

				return result;
			}
			
			return null;
		}

		public virtual TileElementDrawInfo GetBackgroundDrawInfo(TileBackgroundType type, Vector2? cellSize = null)
		{
			return GetAvatarElementDrawInfo(Backgrounds.Find((AvatarElement element) =>
			{
				// Backgrounds match on index only, while letters must also have Kind set to
				// Letter.
				return element.Index.Equals((int)type);
			}), cellSize);
		}

		public virtual TileElementDrawInfo GetLetterDrawInfo(int tileId, Vector2? cellSize = null)
		{
			return GetAvatarElementDrawInfo(Letters.Find((AvatarElement element) => {
				return element.Index.Equals(tileId) && element.Kind.Equals(AvatarElementKind.Letter);
			}), cellSize);
		}
	}
}
