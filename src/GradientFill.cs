/*
 * Fills the rect with a four-corner color gradient that can be rotated by _angle. The corner
 * colors come from one of two brand sets, chosen by the override fields, and each is multiplied by
 * the graphic's base color. FillVBO maps nine points of the rect into the gradient's 0..1 square
 * and samples a bilinear blend at each one. It then emits four quads, which OnPopulateMesh passes
 * to the VertexHelper four vertices at a time. Changing a brand property marks the vertices dirty
 * so the mesh is rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;

public class GradientFill : MaskableGraphic
{
    [Range(0, 360)]
    [SerializeField]
    private float _angle = 0;
    [SerializeField]
    private Game.Brand _overridedBrand;
    [SerializeField]
    private bool _overrideBrand;
    /// <summary>
    /// Corner colors for Ralrelia; the four below are for Calvirel. Both sets start white, so by
    /// default only the base color shows.
    /// </summary>
    [SerializeField]
    private Color _topLeftRalreliaColor = Color.white;
    [SerializeField]
    private Color _topRightRalreliaColor = Color.white;
    [SerializeField]
    private Color _bottomLeftRalreliaColor = Color.white;
    [SerializeField]
    private Color _bottomRightRalreliaColor = Color.white;
    [SerializeField]
    private Color _topLeftCalvirelColor = Color.white;
    [SerializeField]
    private Color _topRightCalvirelColor = Color.white;
    [SerializeField]
    private Color _bottomLeftCalvirelColor = Color.white;
    [SerializeField]
    private Color _bottomRightCalvirelColor = Color.white;

    public Game.Brand OverridedBrand
    {
        get
        {
            return _overridedBrand;
        }
        set
        {
            // Vertices are marked dirty only when SetStruct reports that the value changed.
            if (SetPropertyUtility.SetStruct(ref _overridedBrand, value))
            {
                SetVerticesDirty();
            }
        }
    }

    public bool OverrideBrand
    {
        get
        {
            return _overrideBrand;
        }
        set
        {
            if (SetPropertyUtility.SetStruct(ref _overrideBrand, value))
            {
                SetVerticesDirty();
            }
        }
    }

    public bool IsRalrelia
    {
        get
        {
            // Without the override the brand is Calvirel, so this is false. An overridden brand
            // that is neither value makes both this and IsCalvirel false.
            return (_overrideBrand ? _overridedBrand : Game.Brand.Calvirel) == Game.Brand.Ralrelia;
        }
    }

    public bool IsCalvirel
    {
        get
        {
            return (_overrideBrand ? _overridedBrand : Game.Brand.Calvirel) == Game.Brand.Calvirel;
        }
    }

    private Color topLeftColor
    {
        get
        {
            // The brand color is tinted by the base color. When neither brand matches, the plain
            // base color is used and the fill becomes flat. The other three corners follow the
            // same rule.
            if (IsRalrelia)
                return _topLeftRalreliaColor * color;
            if (IsCalvirel)
                return _topLeftCalvirelColor * color;
            return color;
        }
    }

    private Color topRightColor
    {
        get
        {
            if (IsRalrelia)
                return _topRightRalreliaColor * color;
            if (IsCalvirel)
                return _topRightCalvirelColor * color;
            return color;
        }
    }

    private Color bottomLeftColor
    {
        get
        {
            if (IsRalrelia)
                return _bottomLeftRalreliaColor * color;
            if (IsCalvirel)
                return _bottomLeftCalvirelColor * color;
            return color;
        }
    }

    private Color bottomRightColor
    {
        get
        {
            if (IsRalrelia)
                return _bottomRightRalreliaColor * color;
            if (IsCalvirel)
                return _bottomRightCalvirelColor * color;
            return color;
        }
    }

    private void AddVertex(System.Collections.Generic.List<UIVertex> vbo, Vector2 pos, Vector2 uv, Color color)
    {
        // Every call from FillVBO passes a zero uv, so only the vertex color shapes the fill.
        UIVertex v = UIVertex.simpleVert;
        v.color = color;
        v.position = pos;
        v.uv0 = uv;
        vbo.Add(v);
    }

    Color GetColorAt(Vector2 pos)
    {
        // The left and right edges are each lerped by y, then the two results are lerped by x.
        // Color.Lerp clamps t to 0..1, so a point outside the square takes edge colors. Example:
        // (0.5, 0.5) gives the average of the four corners, and (0, 1) gives top-left.
        return Color.Lerp(Color.Lerp(bottomLeftColor, topLeftColor, pos.y), Color.Lerp(bottomRightColor, topRightColor, pos.y), pos.x);
    }

    /// <summary>
    /// This function is called when the mesh is populated. It generates the quad used for the CanvasRenderer, taking the Rect () and color into account.
    /// </summary>
    /// <param name="vh">VertexHelper to generate mesh with.</param>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        var vbo = new System.Collections.Generic.List<UIVertex>();
        FillVBO(vbo);
        vh.Clear();
        var quad = new UIVertex[4];

        // FillVBO emits sixteen vertices, so the loop runs four times and each group of four
        // becomes one quad.
        for (int i = 0; i < vbo.Count; i += 4)
        {
            vbo.CopyTo(i, quad, 0, 4);
            vh.AddUIVertexQuad(quad);
        }
    }

    private void FillVBO(System.Collections.Generic.List<UIVertex> vbo)
    {
        Rect rect = (base.transform as RectTransform).rect;
        Vector2 center = rect.center;
        Vector2 size = rect.size;
        float radian = _angle * Mathf.Deg2Rad;
        float rsin = Mathf.Sin(radian);
        float rcos = Mathf.Cos(radian);
        // This is the size of a box on the rotated axes that encloses the rect. Example: a 200x100
        // rect at 90 degrees has cos 0 and sin 1, so fitSize is (100, 200). At 0 degrees it is the
        // rect size.
        Vector2 fitSize = new Vector2(Mathf.Abs(size.x * rcos) + Mathf.Abs(size.y * rsin), Mathf.Abs(size.x * rsin) + Mathf.Abs(size.y * rcos));
        Vector2 extends = 0.5f * fitSize;
        // The inverse of scale-by-half-size, rotate and move-to-center sends a rect point to
        // -1..1. Adding one and halving then puts it in 0..1 for GetColorAt.
        Matrix4x4 transform = Matrix4x4.Scale(new Vector3(extends.x, extends.y, 1)).RotatedZ(radian).Translated(center).inverse.Translated(Vector2.one).Scaled(0.5f);
        float x0 = rect.xMax;
        float x1 = rect.xMin;
        float xc = center.x;
        float y0 = rect.yMax;
        float y1 = rect.yMin;
        float yc = center.y;
        Vector2 bl = new Vector2(x1, y1);
        Vector2 bc = new Vector2(xc, y1);
        Vector2 br = new Vector2(x0, y1);
        Vector2 tl = new Vector2(x1, y0);
        Vector2 tr = new Vector2(x0, y0);
        Vector2 tc = new Vector2(xc, y0);
        Vector2 cc = new Vector2(xc, yc);
        Vector2 clr = new Vector2(x0, yc);
        Vector2 cl = new Vector2(x1, yc);
        // Colors are sampled only at these nine points; between them the color is interpolated
        // linearly.
        Color blc = GetColorAt(transform.MultiplyPoint(bl));
        Color brc = GetColorAt(transform.MultiplyPoint(br));
        Color tlc = GetColorAt(transform.MultiplyPoint(tl));
        Color trc = GetColorAt(transform.MultiplyPoint(tr));
        Color ccc = GetColorAt(transform.MultiplyPoint(cc));
        Color clrc = GetColorAt(transform.MultiplyPoint(clr));
        Color tcc = GetColorAt(transform.MultiplyPoint(tc));
        Color clc = GetColorAt(transform.MultiplyPoint(cl));
        Color bcc = GetColorAt(transform.MultiplyPoint(bc));
        // Each quad holds one edge midpoint, that edge's two corners and the center, so its two
        // triangles cover the triangle from the center to that edge. The order is right, left,
        // top, bottom.
        AddVertex(vbo, clr, Vector2.zero, clrc);
        AddVertex(vbo, br, Vector2.zero, brc);
        AddVertex(vbo, cc, Vector2.zero, ccc);
        AddVertex(vbo, tr, Vector2.zero, trc);
        AddVertex(vbo, cl, Vector2.zero, clc);
        AddVertex(vbo, bl, Vector2.zero, blc);
        AddVertex(vbo, cc, Vector2.zero, ccc);
        AddVertex(vbo, tl, Vector2.zero, tlc);
        AddVertex(vbo, tc, Vector2.zero, tcc);
        AddVertex(vbo, tl, Vector2.zero, tlc);
        AddVertex(vbo, cc, Vector2.zero, ccc);
        AddVertex(vbo, tr, Vector2.zero, trc);
        AddVertex(vbo, bc, Vector2.zero, bcc);
        AddVertex(vbo, bl, Vector2.zero, blc);
        AddVertex(vbo, cc, Vector2.zero, ccc);
        AddVertex(vbo, br, Vector2.zero, brc);
    }
}
