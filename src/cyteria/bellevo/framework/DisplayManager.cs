using Game;
using UnityEngine;

namespace cyteria.bellevo.framework
{
    /// <summary>
    /// Measures the screen and tells the UI when its orientation changes: PrepareToOrientationChange
    /// first, then OrientationChanged and SafeAreaChanged.
    /// </summary>
    public class DisplayManager : Singleton<DisplayManager>, IDisplayManager, IInitializable, ILoggable
    {
        public enum EnumLayout
        {
            PortraitNarrow,
            PortraitWide,
            Landscape
        }

        /// <summary>
        /// A screen whose short side is under this many inches is a phone, kept in portrait.
        /// </summary>
        private const float PORTRAIT_ONLY_MAX_SHORT_SIDE_INCHES = 3.5f;

        /// <summary>
        /// Portrait screens at least this wide for their height (tablets) are laid out like
        /// landscape ones.
        /// </summary>
        private const float LANDSCAPE_LIKE_MIN_ASPECT = 0.7f;

        private const float DEFAULT_DPI = 160f;

        public static float DPI = DEFAULT_DPI;

        public static bool EnableRotation = true;

        private bool _measured;

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool IsPortrait
        {
            get { return Height >= Width; }
        }

        public bool IsLandscape
        {
            get { return !IsPortrait; }
        }

        /// <summary>
        /// Short side over long side, from about 9/16 for phones to 3/4 for tablets.
        /// </summary>
        public float Aspect
        {
            get { return Width == 0 || Height == 0 ? 0f : (float) Mathf.Min(Width, Height) / Mathf.Max(Width, Height); }
        }

        public bool IsLansdcapeLike
        {
            get { return Aspect >= LANDSCAPE_LIKE_MIN_ASPECT; }
        }

        public bool IsItPortraitOnlyDevice
        {
            get { return Mathf.Min(Width, Height) / DPI < PORTRAIT_ONLY_MAX_SHORT_SIDE_INCHES; }
        }

        public bool LandscapeOnPortraitOnlyEnabled
        {
            get { return false; }
        }

        public EnumLayout Layout
        {
            get
            {
                if (IsLandscape)
                {
                    return EnumLayout.Landscape;
                }

                return IsLansdcapeLike ? EnumLayout.PortraitWide : EnumLayout.PortraitNarrow;
            }
        }

        public void Initialize(InstanceInitializedCallback initializedCallback = null)
        {
            RecalculateScreen(false);

            if (initializedCallback != null)
            {
                initializedCallback(this);
            }
        }

        /// <summary>
        /// Called after the screen turned, to take its new size and tell the UI.
        /// </summary>
        public void UpdateScreenResolution()
        {
            RecalculateScreen(true);
        }

        /// <summary>
        /// Takes the screen's size; with notify, a change of orientation is announced to the UI.
        /// </summary>
        public void RecalculateScreen(bool notify)
        {
            bool wasPortrait = IsPortrait;
            bool wasMeasured = _measured;

            Width = Screen.width;
            Height = Screen.height;
            DPI = Screen.dpi > 0 ? Screen.dpi : DEFAULT_DPI;
            _measured = true;

            if (notify && wasMeasured && wasPortrait != IsPortrait)
            {
                this.Log("Orientation changed, portrait: " + IsPortrait);
                UISignals.Instance.PrepareToOrientationChange.Dispatch();
                UISignals.Instance.OrientationChanged.Dispatch();
                UISignals.Instance.SafeAreaChanged.Dispatch();
            }
        }
    }
}
