// Stand-in for the Unity engine (host program): UnityEngine.UI.Text and the text generation types (TextGenerator, TextGenerationSettings, UICharInfo, UILineInfo, TextAnchor, wrap modes) with a plain size estimate.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    public partial struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    public partial struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }

    public partial struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
        public float leading;
    }

    /// <summary>
    /// Lays text out without a font: every character is half the font size wide and a line is
    /// the font size times the line spacing high (all times the scale factor, in pixels), words
    /// wrap at the width when wrapping is on, rich-text tags take no room. As in the engine,
    /// there is one character entry more than the text has (the end, where a caret would go),
    /// and four vertices per character entry.
    /// </summary>
    public sealed partial class TextGenerator : IDisposable
    {
        private const int kDefaultFontSize = 14;
        private static readonly Regex s_RichTextTags = new Regex("</?(b|i|size|color|material)(=[^>]*)?>", RegexOptions.IgnoreCase);

        private readonly List<UIVertex> m_Verts = new List<UIVertex>();
        private readonly List<UICharInfo> m_Characters = new List<UICharInfo>();
        private readonly List<UILineInfo> m_Lines = new List<UILineInfo>();
        private Rect m_Extents;
        private int m_FontSizeUsedForBestFit;

        public TextGenerator() { }

        /// <summary>
        /// The capacity is ignored in this stub, whereas in Unity it sizes the generator's buffers
        /// up front.
        /// </summary>
        public TextGenerator(int initialCapacity) { }

        public IList<UIVertex> verts { get { return m_Verts; } }
        public IList<UICharInfo> characters { get { return m_Characters; } }
        public IList<UILineInfo> lines { get { return m_Lines; } }
        public Rect rectExtents { get { return m_Extents; } }
        public int vertexCount { get { return m_Verts.Count; } }
        public int characterCount { get { return m_Characters.Count; } }
        public int characterCountVisible { get { return Math.Max(0, m_Characters.Count - 1); } }
        public int lineCount { get { return m_Lines.Count; } }
        public int fontSizeUsedForBestFit { get { return m_FontSizeUsedForBestFit; } }

        public void Invalidate()
        {
            m_Verts.Clear();
            m_Characters.Clear();
            m_Lines.Clear();
            m_FontSizeUsedForBestFit = 0;
        }

        /// <summary>
        /// Does nothing here, whereas Unity's TextGenerator frees its native text data on Dispose.
        /// </summary>
        public void Dispose() { }

        private static float Scale(TextGenerationSettings settings)
        {
            return settings.scaleFactor > 0 ? settings.scaleFactor : 1f;
        }

        private static string Clean(string str, TextGenerationSettings settings)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;
            str = str.Replace("\r", "");
            return settings.richText ? s_RichTextTags.Replace(str, "") : str;
        }

        private static float LineSpacing(TextGenerationSettings settings)
        {
            return settings.lineSpacing != 0 ? settings.lineSpacing : 1f;
        }

        /// <summary>Splits into lines: at newlines, and at the width (by words) when wrapping.</summary>
        private static List<string> BreakLines(string text, float charWidth, float width, bool wrap)
        {
            var result = new List<string>();
            int maxChars = wrap && width > 0 && charWidth > 0 ? Math.Max(1, (int)Math.Floor(width / charWidth + 0.001f)) : int.MaxValue;
            foreach (var paragraph in text.Split('\n'))
            {
                if (paragraph.Length <= maxChars)
                {
                    result.Add(paragraph);
                    continue;
                }
                string line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (candidate.Length <= maxChars)
                    {
                        line = candidate;
                        continue;
                    }
                    if (line.Length > 0)
                        result.Add(line + " ");
                    line = word;
                    while (line.Length > maxChars)
                    {
                        result.Add(line.Substring(0, maxChars));
                        line = line.Substring(maxChars);
                    }
                }
                result.Add(line);
            }
            return result;
        }

        private static int EffectiveFontSize(string text, TextGenerationSettings settings)
        {
            int size = settings.fontSize > 0 ? settings.fontSize : kDefaultFontSize;
            if (!settings.resizeTextForBestFit)
                return size;

            int max = settings.resizeTextMaxSize > 0 ? settings.resizeTextMaxSize : size;
            int min = Math.Max(1, Math.Min(settings.resizeTextMinSize, max));
            Vector2 extents = settings.generationExtents;
            if (extents.x <= 0 || extents.y <= 0)
                return max;

            float scale = Scale(settings);
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap;
            for (int s = max; s > min; s--)
            {
                float charWidth = s * 0.5f * scale;
                var lines = BreakLines(text, charWidth, extents.x, wrap);
                float height = lines.Count * s * LineSpacing(settings) * scale;
                float width = 0;
                foreach (var l in lines)
                    width = Math.Max(width, l.TrimEnd(' ').Length * charWidth);
                if (height <= extents.y && width <= extents.x)
                    return s;
            }
            return min;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            string text = Clean(str, settings);
            float scale = Scale(settings);
            float charWidth = EffectiveFontSize(text, settings) * 0.5f * scale;
            int longest = 0;
            foreach (var paragraph in text.Split('\n'))
                longest = Math.Max(longest, paragraph.Length);
            return longest * charWidth;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            string text = Clean(str, settings);
            float scale = Scale(settings);
            int size = EffectiveFontSize(text, settings);
            var lines = BreakLines(text, size * 0.5f * scale, settings.generationExtents.x, settings.horizontalOverflow == HorizontalWrapMode.Wrap);
            return lines.Count * size * LineSpacing(settings) * scale;
        }

        public bool PopulateWithErrors(string str, TextGenerationSettings settings, GameObject context)
        {
            // The context is ignored and nothing is logged in this stub, unlike Unity, which logs
            // generation errors and warnings against the context object.
            return Populate(str, settings);
        }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            // This stub lays the text out again on every call, whereas Unity skips the work when
            // the string and settings equal the last ones.
            Invalidate();

            string text = Clean(str, settings);
            float scale = Scale(settings);
            int size = EffectiveFontSize(text, settings);
            m_FontSizeUsedForBestFit = (int)(size * scale);

            float charWidth = size * 0.5f * scale;
            float lineHeight = size * LineSpacing(settings) * scale;
            Vector2 extents = settings.generationExtents;
            var lines = BreakLines(text, charWidth, extents.x, settings.horizontalOverflow == HorizontalWrapMode.Wrap);

            int visibleLines = lines.Count;
            if (settings.verticalOverflow == VerticalWrapMode.Truncate && extents.y > 0 && lineHeight > 0)
                visibleLines = Math.Max(1, Math.Min(lines.Count, (int)Math.Floor(extents.y / lineHeight + 0.001f)));

            float left = -extents.x * settings.pivot.x;
            float top = extents.y * (1 - settings.pivot.y);
            int anchor = (int)settings.textAnchor;
            float alignX = (anchor % 3) * 0.5f;
            float alignY = (anchor / 3) * 0.5f;
            float textHeight = visibleLines * lineHeight;
            float startY = top - (extents.y - textHeight) * alignY;
            m_Extents = new Rect(left, top - extents.y, extents.x, extents.y);

            Color32 color = settings.color;
            int charIndex = 0;
            float x = left;
            float y = startY;
            for (int li = 0; li < visibleLines; li++)
            {
                string line = lines[li];
                float lineWidth = line.TrimEnd(' ').Length * charWidth;
                y = startY - li * lineHeight;
                x = left + (extents.x - lineWidth) * alignX;

                m_Lines.Add(new UILineInfo { startCharIdx = charIndex, height = (int)lineHeight, topY = y, leading = 0 });
                foreach (char c in line)
                {
                    AddChar(x, y, charWidth, lineHeight, color);
                    x += charWidth;
                    charIndex++;
                }
                // The newline that ended the line (not for a line broken by wrapping).
                if (li < visibleLines - 1 && charIndex < text.Length && text[charIndex] == '\n')
                {
                    AddChar(x, y, 0, lineHeight, color);
                    charIndex++;
                }
            }
            // The end of the text.
            AddChar(x, y, 0, lineHeight, color);
            // Always true in this stub, even without a font, whereas Unity's return reports
            // whether generation succeeded.
            return true;
        }

        private void AddChar(float x, float y, float width, float height, Color32 color)
        {
            m_Characters.Add(new UICharInfo { cursorPos = new Vector2(x, y), charWidth = width });
            AddVert(x, y, color, 0, 1);
            AddVert(x + width, y, color, 1, 1);
            AddVert(x + width, y - height, color, 1, 0);
            AddVert(x, y - height, color, 0, 0);
        }

        private void AddVert(float x, float y, Color32 color, float u, float v)
        {
            var vert = UIVertex.simpleVert;
            vert.position = new Vector3(x, y, 0);
            vert.color = color;
            vert.uv0 = new Vector2(u, v);
            m_Verts.Add(vert);
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// A label. Text, font settings and colour are data; sizes come from the plain estimate of
    /// TextGenerator (preferredWidth is about characters × fontSize × 0.5). cachedTextGenerator
    /// is laid out with the current text and rect whenever the text changed since it was last
    /// read.
    /// </summary>
    public partial class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private bool m_BestFit = false;
        [SerializeField] private int m_MinSize = 10;
        [SerializeField] private int m_MaxSize = 40;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [SerializeField] private float m_LineSpacing = 1;

        [SerializeField] protected string m_Text = String.Empty;

        private TextGenerator m_TextCache;
        private TextGenerator m_TextCacheForLayout;
        private int m_TextCacheVersion = -1;

        protected static Material s_DefaultText = null;

        [NonSerialized] protected bool m_DisableFontTextureRebuiltCallback = false;

        protected Text()
        {
            useLegacyMeshGeneration = false;
        }

        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (m_TextCache == null)
                    m_TextCache = new TextGenerator();
                // Unity's getter only creates the generator, but this one also lays the text out
                // again when the dirty version has moved since the last read.
                if (m_TextCacheVersion != m_DirtyVersion)
                {
                    m_TextCacheVersion = m_DirtyVersion;
                    var rt = rectTransform;
                    m_TextCache.Populate(m_Text, GetGenerationSettings(rt != null ? rt.rect.size : Vector2.zero));
                }
                return m_TextCache;
            }
        }

        public TextGenerator cachedTextGeneratorForLayout
        {
            get { return m_TextCacheForLayout ?? (m_TextCacheForLayout = new TextGenerator()); }
        }

        public override Texture mainTexture
        {
            get
            {
                if (font != null && font.material != null && font.material.mainTexture != null)
                    return font.material.mainTexture;
                if (m_Material != null)
                    return m_Material.mainTexture;
                return base.mainTexture;
            }
        }

        public Font font
        {
            get { return m_Font; }
            set
            {
                if (m_Font == value)
                    return;
                m_Font = value;
                SetAllDirty();
            }
        }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    if (String.IsNullOrEmpty(m_Text))
                        return;
                    m_Text = "";
                    SetVerticesDirty();
                }
                else if (m_Text != value)
                {
                    m_Text = value;
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }

        public bool supportRichText
        {
            get { return m_RichText; }
            set { if (m_RichText != value) { m_RichText = value; SetVerticesDirty(); SetLayoutDirty(); } }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set { if (m_BestFit != value) { m_BestFit = value; SetVerticesDirty(); SetLayoutDirty(); } }
        }

        public int resizeTextMinSize
        {
            get { return m_MinSize; }
            set { if (m_MinSize != value) { m_MinSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        }

        public int resizeTextMaxSize
        {
            get { return m_MaxSize; }
            set { if (m_MaxSize != value) { m_MaxSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { if (m_Alignment != value) { m_Alignment = value; SetVerticesDirty(); SetLayoutDirty(); } }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { if (m_FontSize != value) { m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get { return m_HorizontalOverflow; }
            set { if (m_HorizontalOverflow != value) { m_HorizontalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); } }
        }

        public VerticalWrapMode verticalOverflow
        {
            get { return m_VerticalOverflow; }
            set { if (m_VerticalOverflow != value) { m_VerticalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); } }
        }

        public float lineSpacing
        {
            get { return m_LineSpacing; }
            set { if (m_LineSpacing != value) { m_LineSpacing = value; SetVerticesDirty(); SetLayoutDirty(); } }
        }

        public FontStyle fontStyle
        {
            get { return m_FontStyle; }
            set { if (m_FontStyle != value) { m_FontStyle = value; SetVerticesDirty(); SetLayoutDirty(); } }
        }

        /// <summary>The canvas scale factor (every font counts as dynamic); 1 without a canvas.</summary>
        public float pixelsPerUnit
        {
            get
            {
                var localCanvas = canvas;
                if (localCanvas == null)
                    return 1;
                float scale = localCanvas.scaleFactor;
                return scale > 0 ? scale : 1;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            cachedTextGeneratorForLayout.Invalidate();
        }

        protected override void UpdateGeometry()
        {
            if (font != null)
                base.UpdateGeometry();
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            var settings = new TextGenerationSettings();
            settings.generationExtents = extents;
            settings.fontSize = m_FontSize;
            settings.resizeTextMinSize = m_MinSize;
            settings.resizeTextMaxSize = m_MaxSize;
            settings.textAnchor = m_Alignment;
            settings.scaleFactor = pixelsPerUnit;
            settings.color = color;
            settings.font = font;
            var rt = rectTransform;
            settings.pivot = rt != null ? rt.pivot : new Vector2(0.5f, 0.5f);
            settings.richText = m_RichText;
            settings.lineSpacing = m_LineSpacing;
            settings.fontStyle = m_FontStyle;
            settings.resizeTextForBestFit = m_BestFit;
            settings.updateBounds = false;
            settings.horizontalOverflow = m_HorizontalOverflow;
            settings.verticalOverflow = m_VerticalOverflow;
            return settings;
        }

        public static Vector2 GetTextAnchorPivot(TextAnchor anchor)
        {
            switch (anchor)
            {
                case TextAnchor.LowerLeft: return new Vector2(0, 0);
                case TextAnchor.LowerCenter: return new Vector2(0.5f, 0);
                case TextAnchor.LowerRight: return new Vector2(1, 0);
                case TextAnchor.MiddleLeft: return new Vector2(0, 0.5f);
                case TextAnchor.MiddleCenter: return new Vector2(0.5f, 0.5f);
                case TextAnchor.MiddleRight: return new Vector2(1, 0.5f);
                case TextAnchor.UpperLeft: return new Vector2(0, 1);
                case TextAnchor.UpperCenter: return new Vector2(0.5f, 1);
                case TextAnchor.UpperRight: return new Vector2(1, 1);
                default: return Vector2.zero;
            }
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            if (font == null)
                return;

            m_DisableFontTextureRebuiltCallback = true;

            Vector2 extents = rectTransform.rect.size;
            var settings = GetGenerationSettings(extents);
            cachedTextGenerator.PopulateWithErrors(text, settings, gameObject);

            IList<UIVertex> verts = cachedTextGenerator.verts;
            // Unlike Unity, this stub does not snap the first vertex to the pixel grid, so no
            // rounding offset is added to the vertices.
            float unitsPerPixel = 1 / pixelsPerUnit;
            int vertCount = verts.Count - 4;

            toFill.Clear();
            var tempVerts = new UIVertex[4];
            for (int i = 0; i < vertCount; ++i)
            {
                int tempVertsIndex = i & 3;
                tempVerts[tempVertsIndex] = verts[i];
                tempVerts[tempVertsIndex].position *= unitsPerPixel;
                if (tempVertsIndex == 3)
                    toFill.AddUIVertexQuad(tempVerts);
            }

            m_DisableFontTextureRebuiltCallback = false;
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        public virtual float minWidth { get { return 0; } }

        public virtual float preferredWidth
        {
            get
            {
                var settings = GetGenerationSettings(Vector2.zero);
                return cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, settings) / pixelsPerUnit;
            }
        }

        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return 0; } }

        public virtual float preferredHeight
        {
            get
            {
                var settings = GetGenerationSettings(new Vector2(GetPixelAdjustedRect().size.x, 0.0f));
                return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, settings) / pixelsPerUnit;
            }
        }

        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }

        public override string ToString()
        {
            return text;
        }
    }
}
