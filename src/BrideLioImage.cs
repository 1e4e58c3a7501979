/*
 * Draws an ellipse filling its RectTransform as a fan of wedges around the rect centre, and
 * textures it by mapping the same ellipse onto the sprite's outer UV rectangle. With a positive
 * border, each wedge splits into an inner triangle and an outer ring quad whose rim vertices take
 * _borderColor, so the edge blends towards that colour. FillVBO emits vertices in groups of four,
 * and OnPopulateMesh passes each group on as one quad. Every setter that changes a value marks the
 * graphic dirty so the mesh is rebuilt.
 */
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

using System.Collections.Generic;

public class BrideLioImage : MaskableGraphic
{
    [SerializeField]
    private Sprite _sprite;
    [SerializeField]
    private int _sectors = 32;
    [SerializeField]
    private float _border = 2f;
    /// <summary>
    /// The default alpha is zero, so out of the box the border edge fades to transparent white.
    /// </summary>
    [SerializeField]
    private Color _borderColor = new Color (1f, 1f, 1f, 0f);

    public int Sectors
    {
        get { return _sectors; }
        set
        {
            if (_sectors != value)
            {
                _sectors = value;
                SetAllDirty ();
            }
        }
    }

    public float Border
    {
        get { return _border; }
        set
        {
            if (_border != value)
            {
                _border = value;
                SetAllDirty ();
            }
        }
    }

    public Color BorderColor
    {
        get { return _borderColor; }
        set
        {
            if (_borderColor != value)
            {
                _borderColor = value;
                SetAllDirty ();
            }
        }
    }

    public Sprite Sprite
    {
        get { return _sprite; }
        set
        {
            if (_sprite != value)
            {
                _sprite = value;
                SetAllDirty ();
            }
        }
    }

    #region MaskableGraphic

    public override Texture mainTexture
    {
        get { return _sprite ? _sprite.texture : null;  }
    }

    #endregion

    #region Private Logic

    private void AddVertex (List<UIVertex> vbo, Vector2 pos, Vector2 uv, Color color)
    {
        UIVertex vert = UIVertex.simpleVert;
        vert.color = color;
        vert.position = pos;
        vert.uv0 = uv;
        vbo.Add (vert);
    }

    /// <summary>
    /// Point on an ellipse with radii size.x and size.y; for size (50, 30) and angle 0 this is (50,
    /// 0).
    /// </summary>
    private Vector2 Ray (Vector2 size, float angle)
    {
        return new Vector2 (size.x * Mathf.Cos (angle), size.y * Mathf.Sin (angle));
    }

    private Rect NormalizedTextureRect ()
    {
        Vector4 v = DataUtility.GetOuterUV (_sprite);
        return Rect.MinMaxRect (v.x, v.y, v.z, v.w);
    }

    /// <summary>
    /// Scale that pulls a ray inward by border units: len 50 and border 2 give 0.96.
    /// </summary>
    private float BorderRatio (float len, float border)
    {
        return (len - border) / len;
    }

    private void FillVBO (List<UIVertex> vbo)
    {
        if (_sectors < 3)
            return;

        var rect = (transform as RectTransform).rect;
        // Without a sprite the UV rect is empty, so every vertex gets UV (0, 0).
        var texRect = _sprite != null ? NormalizedTextureRect () : new Rect ();
        var pos = rect.center;
        var uvPos = texRect.center;
        var ext = rect.size * 0.5f;
        var uvExt = texRect.size * 0.5f;
        // 32 sectors give a step of about 0.196 radians; the fan closes because the last wedge
        // ends at 2π.
        var angleStep = 2f * Mathf.PI / _sectors;


        for (int i = 0; i < _sectors; i++)
        {
            // The centre is added twice so the wedge's three corners fill a four-vertex group;
            // OnPopulateMesh relies on every group being exactly four vertices.
            AddVertex (vbo, pos, uvPos, color);
            AddVertex (vbo, pos, uvPos, color);

            var p1 = Ray (ext, angleStep * (i + 0));
            var p2 = Ray (ext, angleStep * (i + 1));
            var u1 = Ray (uvExt, angleStep * (i + 0));
            var u2 = Ray (uvExt, angleStep * (i + 1));

            if (_border > 0f)
            {
                var r1 = BorderRatio (p1.magnitude, _border);
                var r2 = BorderRatio (p2.magnitude, _border);

                var pBorder1 = r1 * p1;
                var pBorder2 = r2 * p2;

                var uBorder1 = r1 * u1;
                var uBorder2 = r2 * u2;

                AddVertex (vbo, pos + pBorder1, uvPos + uBorder1, color);
                AddVertex (vbo, pos + pBorder2, uvPos + uBorder2, color);
                // Second group of four: a quad from the inner edge out to the outer edge, in the
                // order inner1, outer1, outer2, inner2.
                AddVertex (vbo, pos + pBorder1, uvPos + uBorder1, color);
                AddVertex (vbo, pos + p1, uvPos + u1, _borderColor);
                AddVertex (vbo, pos + p2, uvPos + u2, _borderColor);
                AddVertex (vbo, pos + pBorder2, uvPos + uBorder2, color);
            }
            else
            {
                AddVertex (vbo, pos + p1, uvPos + u1, color);
                AddVertex (vbo, pos + p2, uvPos + u2, color);
            }
        }
    }

    #endregion

    #region MaskableGraphic

    protected override void OnPopulateMesh (VertexHelper vh)
    {
        var vbo = new List<UIVertex> ();
        FillVBO (vbo);
        // Cleared after FillVBO, so when there are fewer than 3 sectors the old mesh is still
        // removed and nothing is drawn.
        vh.Clear ();
        var vert = new UIVertex[4];
        for (int i = 0; i < vbo.Count; i += 4)
        {
            vbo.CopyTo (i, vert, 0, 4);
            vh.AddUIVertexQuad (vert);
        }
    }

    #endregion
}
