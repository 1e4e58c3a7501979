/*
 * Shows a frame-rate counter on the system console layer, optionally followed by a version string.
 * The counter starts hidden, is refreshed through UpdateFPS every 50 frames, and can be placed
 * opposite a banner's corner.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace cyteria.bellevo.framework
{
    /// <summary>
    /// View with FPS test - VERY useful for the development process!
    /// </summary>
    public class FrameworkFPSView : SystemConsoleView
    {
        #region inner classses
        /// <summary>
        /// SetPlacement casts its int argument to this enum, so the declaration order fixes the
        /// meaning of each number.
        /// </summary>
        public enum BannerPosition
        {
            PortraitBottom,
            PortraitTop,
            LandscapeLeftBottom,
            LandscapeLeftTop,
            LandscapeRightBottom,
            LandscapeRightTop
        }
        #endregion

        #region member variables
        /// <summary>
        /// Number of frames averaged for each displayed value.
        /// </summary>
        const float NUM_OF_FRAMES = 50.0f;
        private Text _fpsText;
        int _numberOfFrames;
        float _summaryTime;
        string _version = String.Empty;
        #endregion

        #region properties
        public override string PrefabName
        {
            get { return "Framework/Prefabs/FPSView"; }
        }

        public override bool Localizable
        {
            get { return false; }
        }
        #endregion

        #region methods

        public override void OnCreate()
        {
            _fpsText = PrefabObject.transform.Find("FPSText").GetComponent<Text>();
            // The counter starts hidden until ToggleFPS or ShowFPS turns it on.
            bool useFPSTester = false;
            ShowFPS(useFPSTester);
            base.OnCreate();
        }

        public void UpdateFPS(float dt)
        {
            _summaryTime += dt;
            if (++_numberOfFrames >= NUM_OF_FRAMES)
            {
                // Average rate over the batch. For example, 50 frames in 0.8 s shows "62.5".
                string fpsStr = string.Format("{0:F1}", _numberOfFrames / _summaryTime);
                if (!string.IsNullOrEmpty(_version))
                {
                    fpsStr += ", v: " + _version;
                }
                _fpsText.text = fpsStr;
                _numberOfFrames = 0;
                _summaryTime = 0.0f;
            }
        }

        public void ToggleFPS()
        {
            bool show = !IsFPSShown();
            ShowFPS(show);
        }

        public bool IsFPSShown()
        {
            return PrefabObject.activeSelf;
        }

        public void ShowFPS(bool show)
        {
            // Shows or hides the whole prefab object.
            PrefabObject.SetActive(show);
        }

        public void SetGameVerison(string verison)
        {
            _version = verison;
        }

        public void SetPlacement(int placement)
        {
            RectTransform rt = PrefabObject.GetComponent<RectTransform>();

            bool top = BannerOnTop((BannerPosition)placement);

            // A top banner puts the panel's anchor at the parent's bottom-left with no offset.
            // Otherwise the anchor is the top-left, moved down by the panel's height (height 40
            // gives y = -40).
            float anchorValue = top ? 0 : 1;
            float anchoredPositionY = top ? 0 : -rt.rect.height;

            rt.anchorMax = new Vector2(0, anchorValue);
            rt.anchorMin = new Vector2(0, anchorValue);
            rt.anchoredPosition = new Vector2(0, anchoredPositionY);
        }

        private bool BannerOnTop(BannerPosition placement)
        {
            // Every value not listed as a bottom position, including out-of-range casts, counts as
            // top.
            bool ret = true;

            switch(placement)
            {
            case BannerPosition.LandscapeLeftBottom:
            case BannerPosition.LandscapeRightBottom:
            case BannerPosition.PortraitBottom:
                ret = false;
                break;
            }

            return ret;
        }
        #endregion
    }
}
