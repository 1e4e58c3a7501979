/*
 * Recolors every vertex of a UI graphic's mesh with a color chosen by brand. Color picks the
 * serialized color for the brand, ApplyColor writes it into one vertex according to _blendType,
 * and both ModifyMesh overloads pull the vertices out as a triangle stream, pass them through
 * ModifyVertices and write them back. While the component is inactive the vertices are left as
 * they were, but the mesh is still rebuilt.
 */
namespace Widget {
    using Game;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    [ExecuteInEditMode]
    public class BrandedColorEffect : BaseMeshEffect {
        [SerializeField]
        private Color _colorRalrelia;
        [SerializeField]
        private Color _colorCalvirel;
        [SerializeField]
        Brand _overridedBrand;
        [SerializeField]
        bool _overrideBrand;

        [SerializeField]
        private BlendType _blendType;

        public enum BlendType {
            DestinationColor,
            Multiply
        }

        private bool IsRalrelia {
            get { return (_overrideBrand ? _overridedBrand : Brand.Calvirel) == Brand.Ralrelia; }
        }
        private bool IsCalvirel {
            get { return (_overrideBrand ? _overridedBrand : Brand.Calvirel) == Brand.Calvirel; }
        }
        public Color Color {
            get {
                if (IsRalrelia)
                    return _colorRalrelia;
                if (IsCalvirel)
                    return _colorCalvirel;
                // Reached only for an overridden brand that is neither Ralrelia nor Calvirel;
                // without an override the Calvirel color is used.
                return Color.white;
            }
        }
        /// <summary>
        /// DestinationColor replaces the vertex color; Multiply scales it per channel, e.g. vertex
        /// (1, 0.5, 0.5, 1) times (0.5, 1, 1, 1) gives (0.5, 0.5, 0.5, 1). Any other value returns
        /// the vertex unchanged.
        /// </summary>
        protected UIVertex ApplyColor(UIVertex vt, Color color) {
            switch (_blendType) {
                case BlendType.DestinationColor:
                    vt.color = color;
                    break;
                case BlendType.Multiply:
                    vt.color = (Color32)((Color)vt.color * color);
                    break;
            }
            return vt;
        }

        private void ModifyVertices(List<UIVertex> verts) {
            if (!IsActive())
                return;
            // Read once before the loop; every vertex gets the same color.
            var brandedColor = Color;
            for (int i = 0; i < verts.Count; i++)
                verts[i] = ApplyColor(verts[i], brandedColor);
        }

        public override void ModifyMesh(VertexHelper vh) {
            List<UIVertex> verts = new List<UIVertex>();
            // The stream lists each triangle separately, so a quad of 4 vertices comes out as 6,
            // and it goes back in through AddUIVertexTriangleStream after Clear.
            vh.GetUIVertexStream(verts);
            ModifyVertices(verts);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }

        public override void ModifyMesh(Mesh mesh) {
            List<UIVertex> verts = new List<UIVertex>();
            // One helper only reads the existing mesh and is disposed; a new, empty helper
            // receives the recolored stream and writes it back into the same mesh.
            using (VertexHelper vh = new VertexHelper(mesh)) {
                vh.GetUIVertexStream(verts);
            }
            ModifyVertices(verts);
            using (VertexHelper vh = new VertexHelper()) {
                vh.AddUIVertexTriangleStream(verts);
                vh.FillMesh(mesh);
            }
        }
    }
}
