/*
 * Static UI helpers with no state of their own. They map a dictionary type or a language ID to a
 * FlagFrames value, and pick the localized title for a word list. They clone a RectTransform under
 * a new parent so it covers the same screen area, test text for left alignment and choose the
 * container path for popups. A fixed-value ITileProxy is included too. CloneUIElement sets up the
 * clone's anchors and pivot and then hands the sizing to UpdateClonePosition, which is public and
 * can also re-fit an existing clone on its own.
 */
using Dictionary;
using cyteria.bellevo.framework;
using Elements;
using Game;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Utils
{
    public static class UIUtils
    {
        /// <summary>
        /// Scene paths for dialog containers; GetPopupContainerPath picks among the onboarding,
        /// all-panels and centre paths.
        /// </summary>
        public const string LeftPanelContainerPath = "AllPanels/LeftPanel/DialogContainer";
        public const string CenterPanelContainerPath = "AllPanels/CenterPanel/DialogContainer";
        public const string RightPanelContainerPath = "AllPanels/RightPanel/DialogContainer";
        public const string AllPanelContainerPath = "AllPanels/DialogContainer";
        public const string OnboardingContainerPath = "TapToContinue/Container";

        /// <summary>
        /// Every value from dictTypeFirst up to, but not including, dictFrenchFirst counts as
        /// English. Each other branch has equal lower and upper bounds, so it matches only that
        /// language's First value. Anything unmatched stays Invalid.
        /// </summary>
        public static FlagFrames GetDictionaryFrameIndex(Dictionary.DictType dictType)
        {
            FlagFrames result = FlagFrames.Invalid;
            if (DictType.dictTypeFirst <= dictType &&
                dictType < DictType.dictFrenchFirst)
            {
                // dictTypeFirst alone gets InternationalEnglish; the other values in the English
                // range get English.
                result = dictType == DictType.dictTypeFirst ? FlagFrames.InternationalEnglish : FlagFrames.English;
            }
            else if (DictType.dictFrenchFirst <= dictType &&
                dictType <= DictType.dictFrenchFirst)
            {
                result = FlagFrames.French;
            }
            else if (DictType.dictSpanishFirst <= dictType &&
                dictType <= DictType.dictSpanishFirst)
            {
                result = FlagFrames.Spanish;
            }
            else if (DictType.dictItalianFirst <= dictType &&
               dictType <= DictType.dictItalianFirst)
            {
                result = FlagFrames.Italian;
            }
            else if (DictType.dictGermanFirst <= dictType &&
               dictType <= DictType.dictGermanFirst)
            {
                result = FlagFrames.German;
            }
            else if (DictType.dictPortugueseFirst <= dictType &&
                dictType <= DictType.dictPortugueseFirst)
            {
                result = FlagFrames.Brazil;
            }
            return result;
        }

        public static FlagFrames GetDictionaryFrameIndex(LangID langID)
        {
            FlagFrames result = FlagFrames.Invalid;
            // Only the six listed languages map to a frame; any other LangID returns Invalid.
            switch (langID)
            {
                case LangID.ENG_US:
                    // US English depends on DefineConstants.IsRalrelia: English when it is set,
                    // InternationalEnglish otherwise.
                    result = DefineConstants.IsRalrelia ? FlagFrames.English : FlagFrames.InternationalEnglish;
                    break;
                case LangID.FRE_FR:
                    result = FlagFrames.French;
                    break;
                case LangID.SPA_ES:
                    result = FlagFrames.Spanish;
                    break;
                case LangID.ITA_IT:
                    result = FlagFrames.Italian;
                    break;
                case LangID.GER_DE:
                    result = FlagFrames.German;
                    break;
                case LangID.POR_BR:
                    result = FlagFrames.Brazil;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps the dictionary type to a string ID and returns that ID's text from
        /// StringManager.Instance.Localize.
        /// </summary>
        public static string GetWordsListTitleLocString(Dictionary.DictType dictType)
        {
            StringManager sm = StringManager.Instance;

            string result = string.Empty;
            switch (dictType)
            {
                case Dictionary.DictType.dictEnglishTwl:
                    result = "GSCNPP_TXT_WRDLST_TTL_TWL_STRID";
                    break;
                case Dictionary.DictType.dictEnglishMerriamWebster:
                    result = "GSCNPP_TXT_WRDLST_TTL_MW_STRID";
                    break;
                case Dictionary.DictType.dictTypeFirst:
                    result = "GSCNPP_TXT_WRDLST_TTL_COLLINS_STRID";
                    break;
                case Dictionary.DictType.dictFrenchFirst:
                    result = "GSCNPP_TXT_WRDLST_TTL_FWL_STRID";
                    break;
                case Dictionary.DictType.dictSpanishFirst:
                    result = "GSCNPP_TXT_WRDLST_TTL_SWL_STRID";
                    break;
                case Dictionary.DictType.dictItalianFirst:
                    result = "GSCNPP_TXT_WRDLST_TTL_IWL_STRID";
                    break;
                case Dictionary.DictType.dictGermanFirst:
                    result = "GSCNPP_TXT_WRDLST_TTL_GWL_STRID";
                    break;
                case Dictionary.DictType.dictPortugueseFirst:
                    result = "GSCNPP_TXT_WRDLST_TTL_PWL_STRID";
                    break;
                // An unlisted type logs an error and still passes string.Empty on to Localize
                // rather than throwing.
                default:
                    Debug.LogError("Dictionary dlg view: invalid dict type");
                    break;
            }
            return sm.Localize(result);
        }

        /// <summary>
        /// Instantiates a copy of uiElement, reparents it under parentTransform and fits it over
        /// the original's on-screen rectangle; the caller gets the new GameObject.
        /// </summary>
        public static GameObject CloneUIElement(RectTransform uiElement, RectTransform parentTransform)
        {
            GameObject cloneObject = UnityEngine.Object.Instantiate(uiElement.gameObject);
            RectTransform cloneRect = cloneObject.GetComponent<RectTransform>();
            // worldPositionStays is true, but position, size and scale are all rewritten below, so
            // only the parent link from this call survives.
            cloneRect.SetParent(parentTransform, true);            

            // Both anchors on the parent's bottom-left corner and a centred pivot make
            // localPosition place the clone's centre and let SetSizeWithCurrentAnchors set plain
            // width and height.
            cloneRect.anchorMin = Vector2.zero;
            cloneRect.anchorMax = Vector2.zero;
            cloneRect.pivot = new Vector2(0.5f, 0.5f);
            
            // Reset here; UpdateClonePosition replaces it with the computed ratio.
            cloneRect.localScale = Vector2.one;

            UpdateClonePosition(uiElement, cloneRect);            

            return cloneObject;
        }

        /// <summary>
        /// The original's screen rectangle, seen through the original's camera, is converted into
        /// the clone parent's local space: its centre becomes the clone's localPosition and its
        /// corners give the extent the clone must cover.
        /// </summary>
        public static void UpdateClonePosition(RectTransform originalRect, RectTransform cloneRect)
        {
            Vector2 clonePosition = Vector3.zero;
            RectTransform parent = cloneRect.parent as RectTransform;

            Camera cam = originalRect.GetCamera();
            Rect screenRect = originalRect.GetScreenRect();

            parent.ScreenPointToLocalPoint(screenRect.center, out clonePosition, cam);
            Vector2 min = Vector2.zero;
            // The corner conversions use the same camera as the centre conversion.
            parent.ScreenPointToLocalPoint(screenRect.min, out min, cam);
            Vector2 max = Vector2.zero;
            parent.ScreenPointToLocalPoint(screenRect.max, out max, cam);            
            cloneRect.localPosition = clonePosition;

            // The clone keeps the original's unscaled rect size and reaches the on-screen size
            // through localScale = local extent / original size, e.g. corners 60 units apart over
            // a 120-wide original give an x scale of 0.5.
            cloneRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, originalRect.rect.width);
            cloneRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, originalRect.rect.height);
            cloneRect.localScale = new Vector2((max.x - min.x) / originalRect.rect.width,
                                               (max.y - min.y) / originalRect.rect.height);
        }

        /// <summary>
        /// True only for the upper, middle and lower left anchors; centred or right-aligned text
        /// returns false.
        /// </summary>
        public static bool IsTextLeftAligned(LocalizableText text)
        {
            if (text.alignment == TextAnchor.LowerLeft ||
                text.alignment == TextAnchor.MiddleLeft ||
                text.alignment == TextAnchor.UpperLeft)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Until onboarding is done, popups go to the onboarding container unless isExchange is
        /// set. Otherwise landscape uses the all-panels container and portrait uses the centre
        /// panel.
        /// </summary>
        public static string GetPopupContainerPath(bool isExchange = false)
        {
            if (!Singleton<OnboardingManager>.Instance.IsOnboardingDone && !isExchange)
            {
                return OnboardingContainerPath;
            }
            return Singleton<DisplayManager>.Instance.IsLandscape ? UIUtils.AllPanelContainerPath : CenterPanelContainerPath;
        }
        
        public enum VerticalAlignment
	    {
            Top = 0,
            Bottom,
            Center
        }

        /// <summary>
        /// ITileProxy with a fixed letter, value and joker flag; Id is always 0.
        /// </summary>
        public class DummyTile : ITileProxy
        {
            private char _letter;
            private int _value;
            private bool _isJoker;

            public DummyTile(char letter, int value, bool isJoker = false)
            {
                _letter = letter;
                _value = value;
                _isJoker = isJoker;
            }

            public char Letter
            {
                get
                {
                    return _letter;
                }
            }

            public int Value
            {
                get
                {
                    return _value;
                }
            }

            public bool IsJoker
            {
                get
                {
                    return _isJoker;
                }
            }

            public int Id
            {
                get
                {
                    return 0;
                }
            }
        }
    }
}
