/*
 * A ScriptableObject that describes a tile atlas: one texture plus lists of letter, background,
 * score and generic elements. Lookups find an element by Index, and for letters also by Kind. The
 * element's pixel rect becomes UVs with the y axis flipped, and its placement becomes corners
 * normalised to the cell. These are scaled to pixels when a size is given. When no element
 * matches, null is returned, and TilePainter then skips that quad.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Utils;

namespace Widgets
{
	[Serializable]
	public class TileStyle : ScriptableObject, ITileStyle 
	{
		[SerializeField]
	    Texture2D _texture;
		[SerializeField]
	    public List<TileElement> TileElements;

        [SerializeField]
        public List<TileElement> Letters;

        [SerializeField]
        public List<TileElement> Backgrounds;

        [SerializeField]
        public List<TileElement> Scores;

        [SerializeField]
	    Vector2 _cellSize = Vector2.zero;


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

	    TileElementDrawInfo GetDrawInfoForTileElement(TileElement found, Vector2? cellSize)
        {
            if (found != null)
            {
                TileElementDrawInfo info = new TileElementDrawInfo();

                if (_texture != null)
                {
                    // TileRect is measured top-down, so v is flipped: in a 512-tall texture, yMin
                    // 0 and yMax 64 map to v 0.875 through 1.
                    info.UV0 = new Vector2(found.TileRect.xMin / _texture.width, 1.0f - found.TileRect.yMax / _texture.height);
                    info.UV1 = new Vector2(found.TileRect.xMax / _texture.width, 1.0f - found.TileRect.yMin / _texture.height);
                }

                Vector2 pos   = found.Offset;
                Vector2 tileSize = found.Size;

                if (_cellSize != Vector2.zero)
                {
                    // Centring example: a 100×100 cell and an element of Size 80×60 shift pos by
                    // (10,20).
                    pos     += 0.5f * new Vector2(_cellSize.x - found.Size.x, _cellSize.y - found.Size.y);
                    tileSize = _cellSize;
                }

                // The y axis flips here too: with cell height 100, rect height 40 and pos.y 20,
                // Pos0.y = 0.4 and Pos1.y = 0.8. The quad's width and height come from TileRect,
                // not Size.
                info.Pos0 = new Vector2(pos.x / tileSize.x, (tileSize.y - found.TileRect.height - pos.y) / tileSize.y);
                info.Pos1 = info.Pos0 + new Vector2(found.TileRect.width / tileSize.x, found.TileRect.height / tileSize.y);

                // Without cellSize the corners stay normalised to 0–1; with it they are multiplied
                // out to pixels.
                if (cellSize.HasValue)
                {
                    info.Pos0.Scale(cellSize.Value);
                    info.Pos1.Scale(cellSize.Value);
                }
                    
                return info;
            }
            return null;
        }

        public virtual TileElementDrawInfo GetTileElementDrawInfo(TileElementKind kind, int index, Vector2? cellSize = null)
        {
            switch (kind)
            {
                case TileElementKind.Background:
                    return GetDrawInfoForTileElement(Backgrounds.Find(element => element.Index.Equals(index)), cellSize);
                case TileElementKind.Letter:
                case TileElementKind.Joker:
                    // Letter and Joker elements share the Letters list and are told apart by Kind.
                    return GetDrawInfoForTileElement(Letters.Find(element => element.Index.Equals(index) && element.Kind == kind), cellSize);
                case TileElementKind.Score:
                    return GetDrawInfoForTileElement(Scores.Find(element => element.Index.Equals(index)), cellSize);
                default:
                    // Any other kind is searched in TileElements by index only.
                    return GetDrawInfoForTileElement(TileElements.Find(element => element.Index.Equals(index)), cellSize);
            }
        }

        public virtual TileElementDrawInfo GetBackgroundDrawInfo(TileBackgroundType type, Vector2? cellSize = null)
        {
            return GetDrawInfoForTileElement(Backgrounds.Find(element => element.Index.Equals((int)type)), cellSize);
        }

        public virtual TileElementDrawInfo GetLetterDrawInfo(char letter, bool isJoker, Vector2? cellSize = null)
        {
            int letterIndex = LetterDefines.GetLetterSpriteIndex(letter);
            return GetDrawInfoForTileElement(Letters.Find(element => element.Index.Equals(letterIndex) && (isJoker ? element.Kind == TileElementKind.Joker : element.Kind == TileElementKind.Letter)), cellSize);
        }

        public virtual TileElementDrawInfo GetScoreDrawInfo(int score, Vector2? cellSize = null)
        {
            // A score element's Index is matched directly against the score value.
            return GetDrawInfoForTileElement(Scores.Find(element => element.Index.Equals(score)), cellSize);
        }
    }
}
