/*
 * Extends Unity's Text with two features: optional cropping of overlong text to a width with a
 * suffix, and a mesh build that snaps glyph quads to whole screen pixels. Every setter that can
 * change the rendered width calls Crop, which keeps the uncropped string in _initialText and
 * writes the cropped one to base.text. The text getter returns the uncropped string except while
 * OnPopulateMesh runs, when _isGoingToDraw makes it return the cropped one for the mesh.
 * OnPopulateMeshPerfect replaces the stock mesh build with per-quad offsets measured against
 * GetScreenRect and the parents' scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace cyteria.bellevo.framework
{
    [RequireComponent(typeof(RectTransform))]
    public class LocalizableText : Text
    {
        /// <summary>
        /// None leaves Crop inert; OwnWidth crops to the rect width, and Value crops to
        /// _croppingSizeValue.
        /// </summary>
        [SerializeField] private CropBy _cropTextBy = CropBy.None;

        public enum CropBy
        {
            None,
            OwnWidth,
            Value
        }

        /// <summary>
        /// Fixing jagged lines by translating character positions by a fraction of a pixel so that they land exactly on full pixels
        /// </summary>
        readonly UIVertex[] m_TempVerts = new UIVertex[4];
        /// <summary>
        /// m_DisableFontTextureRebuiltCallback is held true while generating, as the base Text
        /// does, so a font texture change during Populate does not trigger a rebuild of this text.
        /// The last four generated vertices are left out of vertexCount, and fewer than four
        /// remaining leaves the mesh empty.
        /// </summary>
        private void OnPopulateMeshPerfect(VertexHelper toFill)
        {
            if (font == null)
            {
                return;
            }

            m_DisableFontTextureRebuiltCallback = true;
            var rectSize = base.rectTransform.rect.size;
            TextGenerationSettings settings = GetGenerationSettings(rectSize);
            cachedTextGenerator.Populate(text, settings);
            IList<UIVertex> verts = cachedTextGenerator.verts;

            float unitsPerPixel = 1 / pixelsPerUnit;
            int vertexCount = verts.Count - 4;

            toFill.Clear();
            if (vertexCount < 4)
            {
                return;
            }

            RectTransform rectTransform = GetComponent<RectTransform>();
            Rect screenRect = rectTransform.GetScreenRect();
            rectTransform = rectTransform.parent as RectTransform;
            float scaleX = 1;
            float scaleY = 1;
            // Multiplies the local scales of the parent chain, starting at the parent and stopping
            // before the topmost transform; the text's own scale and the root's are not included.
            while (rectTransform.parent != null)
            {
                var rtScale = rectTransform.localScale;
                if (rtScale.y > 0)
                {
                    scaleX *= rtScale.x;
                }
                if (rtScale.y > 0)
                {
                    scaleY *= rtScale.y;
                }
                rectTransform = rectTransform.parent as RectTransform;
            }

            // vx, vy is the alignment anchor on GetScreenRect's rect; for example, pivot (0, 1)
            // gives x and y + height.
            Vector2 align = GetTextAnchorPivot(alignment);
            var vy = (screenRect.y + screenRect.height * align.y);
            var vx = (screenRect.x + screenRect.width * align.x);

            float xMin = 0;
            float posX = 0;
            float posY = 0;
            float yOffset = 0;
            float beginningOfLineX = verts[0].position.x;
            bool isNewText = true;
            int maxLetters = vertexCount;

            // Vertices come in quads of four; the offset is computed at each quad's first vertex
            // (j == 0) and applied to all four.
            for (int i = 0; i < maxLetters; i++)
            {
                int j = i & 3;
                if (j == 0)
                {
                    // A quad starting left of the previous one begins a new line, so the carried
                    // offset resets and the line gets its own vertical snap.
                    if (verts[i].position.x < beginningOfLineX)
                    {
                        posX = 0;
                        isNewText = true;
                    }
                    beginningOfLineX = verts[i].position.x;

                    var xx = vx + verts[i].position.x * scaleX;
                    posY = vy + verts[i + 2].position.y * scaleY;
                    // xMin is the shift to the nearest whole pixel: a start at 10.3 gives -0.3,
                    // and a start at 10.7 gives 0.3.
                    xMin = Mathf.Floor(xx + 0.5f) - xx;
                    posX *= scaleX;
                    if (isNewText)
                    {
                        // The vertical snap uses the y of the quad's third vertex and is fixed
                        // once per line, so every glyph in a line moves by the same y amount.
                        yOffset = (Mathf.Floor(posY + 0.5f) - posY) / scaleY;
                        isNewText = false;
                    }
                    else
                    {
                        // Later quads move xMin by whole pixels until it lies between -0.4 and 0.6
                        // of the previous quad's shift; for example, a previous shift of 0.45 and
                        // a new one of -0.3 gives 0.7, which keeps neighbouring glyph offsets
                        // close.
                        while (xMin - posX < -0.4f)
                        {
                            xMin += 1;
                        }
                        while (xMin - posX > 0.6f)
                        {
                            xMin -= 1;
                        }
                    }
                    // Stored in local units, so it adds to vertex positions before the
                    // unitsPerPixel scaling.
                    posX = xMin / scaleX;
                }

                m_TempVerts[j] = verts[i];
                m_TempVerts[j].position.x += posX;
                m_TempVerts[j].position.y += yOffset;
                m_TempVerts[j].position *= unitsPerPixel;
                if (j == 3)
                {
                    toFill.AddUIVertexQuad(m_TempVerts);
                }
            }
            m_DisableFontTextureRebuiltCallback = false;
        }

        public CropBy CropTextBy
        {
            get
            {
                return _cropTextBy;
            }
            set
            {
                if (_cropTextBy == value)
                {
                    return;
                }
                _cropTextBy = value;
                Crop();
            }
        }

        [FormerlySerializedAs("stringID")]
        [SerializeField]
        private string _stringID = "UNKNOWN_ID";
        [SerializeField] private string _croppedEndsWith = "..";
        [SerializeField] private float _croppingSizeValue = 100f;

        public float CroppingSizeValue
        {
            get { return _croppingSizeValue; }

            set
            {
                // Negative values become 0, and since the maximum is the value itself, any other
                // value passes unchanged.
                value = Mathf.Clamp(value, 0f, value);

                if (Mathf.Approximately(_croppingSizeValue, value))
                {
                    return;
                }
                _croppingSizeValue = value;
                Crop();
            }
        }

        public string stringID
        {
            get
            {
                return _stringID;
            }
            set
            {
                // Setting an ID localizes it at once when StringManager exists; otherwise only the
                // ID is stored and the text keeps its old value.
                if (_stringID.Equals(value))
                {
                    return;
                }
                _stringID = value;
                if (StringManager.Instance != null)
                {
                    text = StringManager.Instance.Localize(_stringID);
                }
            }
        }

        private string _initialText;
        private float _maxWidth;
        private bool _isGoingToDraw;

        public override string text
        {
            get
            {
                // Outside mesh building, callers get the uncropped string whenever one is kept, so
                // reading text and writing it back does not add a second suffix.
                return !_isGoingToDraw && _initialText != null ? _initialText : base.text;
            }
            set
            {
                base.text = value;
                // Dropping the old uncropped copy first lets Crop read the new value through the
                // getter.
                _initialText = null;
                Crop();
            }
        }

        /// <summary>
        /// These new members hide the base ones so that changes go through Crop; code that sets
        /// them through a Text reference reaches the base members and does not recrop.
        /// </summary>
        public new Font font
        {
            get
            {
                return base.font;
            }
            set
            {
                if (font == value)
                {
                    return;
                }
                base.font = value;
                Crop();
            }
        }

        public new int fontSize
        {
            get
            {
                return base.fontSize;
            }
            set
            {
                if (fontSize == value)
                {
                    return;
                }
                base.fontSize = value;
                Crop();
            }
        }

        public new FontStyle fontStyle
        {
            get
            {
                return base.fontStyle;
            }
            set
            {
                if (fontStyle == value)
                {
                    return;
                }
                base.fontStyle = value;
                Crop();
            }
        }

        public new float lineSpacing
        {
            get
            {
                return base.lineSpacing;
            }
            set
            {
                if (lineSpacing == value)
                {
                    return;
                }
                base.lineSpacing = value;
                Crop();
            }
        }

        public float CurrentMaxWidth
        {
            get
            {
                switch (_cropTextBy)
                {
                    case CropBy.OwnWidth:
                        {
                            return rectTransform.rect.width;
                        }
                    case CropBy.Value:
                        {
                            return _croppingSizeValue;
                        }
                    default:
                        {
                            // Used for None, but Crop returns before reading the width in that
                            // case.
                            return 0f;
                        }
                }
            }
        }

        /// <summary>
        /// Example: max 80, suffix 10 wide, and a 20-character text 100 wide give maxTextWidth 70.
        /// The first cut is floor(70/100*20) = 14 characters, trimmed of trailing spaces and
        /// hyphens, and cutting repeats until the text measures under 70; then the suffix is
        /// appended.
        /// </summary>
        public void Crop()
        {
            if (_cropTextBy == CropBy.None)
            {
                return;
            }
            _maxWidth = CurrentMaxWidth;
            var settings = GetGenerationSettings(Vector2.zero);
            settings.font = font;
            settings.fontSize = fontSize;
            settings.scaleFactor = rectTransform.localScale.x;
            var currentText = text;
            var preferredWidth = cachedTextGenerator.GetPreferredWidth(currentText, settings);
            if (_maxWidth >= preferredWidth)
            {
                // The text fits, so the full string is put back, which also restores text that was
                // cropped earlier once space grows.
                base.text = currentText;
                return;
            }
            _initialText = currentText;
            var maxTextWidth = _maxWidth - cachedTextGenerator.GetPreferredWidth(_croppedEndsWith, settings);
            if (maxTextWidth <= 0f)
            {
                // With no room even for the suffix, the text becomes empty.
                base.text = string.Empty;
                return;
            }
            while (maxTextWidth < preferredWidth)
            {
                var newLength = (int)Mathf.Floor(maxTextWidth / preferredWidth * currentText.Length);
                currentText = currentText.Substring(0, newLength).TrimEnd(' ', '-');
                preferredWidth = cachedTextGenerator.GetPreferredWidth(currentText, settings);
            }
            base.text = currentText + _croppedEndsWith;
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // Recrops only when the crop width actually changed, for example when an OwnWidth rect
            // is resized.
            if (Mathf.Approximately(CurrentMaxWidth, _maxWidth))
            {
                return;
            }
            Crop();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // The flag makes the text getter return the cropped base.text while the mesh is built.
            _isGoingToDraw = true;
            OnPopulateMeshPerfect(vh);
            _isGoingToDraw = false;
        }

        public static void RecalculateTexts(GameObject gameObject)
        {
            // Calls SetAllDirty on every LocalizableText under the object, inactive ones included,
            // to force a full rebuild.
            LocalizableText[] texts = gameObject.GetComponentsInChildren<LocalizableText>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i].SetAllDirty();
            }
        }
    }
}
