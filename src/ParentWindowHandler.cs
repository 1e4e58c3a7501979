/*
 * Keeps one of two banner placeholders, top or bottom, visible in each of three screen panels, and
 * holds anchor references for an error widget plus a switch for UI raycasting. OnEnable builds a
 * map for each panel from vertical alignment to placeholder object, then applies the serialized
 * alignments. EnableBanner only records a new alignment. UpdateAllBanners later applies it to
 * panels whose alignment differs from the last applied one. _currentBannerAlignments holds what
 * was last applied, which is what lets UpdateAllBanners skip unchanged panels.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;
using Utils;

[ExecuteInEditMode]
public class ParentWindowHandler : BaseViewHandler
{
    /// <summary>
    /// Count is a sentinel, not a panel: its value 3 sizes every per-panel array, so a new panel
    /// must be declared before it.
    /// </summary>
    public enum BannerPanel
    {
        Left,
        Center,
        Right,
        Count
    }

    public RectTransform ErrorWidgetLeftAnchor;
    public RectTransform ErrorWidgetLeftAnchorTop;
    public RectTransform ErrorWidgetCenterLandscapeAnchor;
    public RectTransform ErrorWidgetCenterPortraitAnchor;
    public RectTransform ErrorWidgetCenterPortraitAnchorWithTopBanner;
    public RectTransform ErrorWidgetRightAnchor;
    public RectTransform ErrorWidgetRightAnchorWithTopBanner;
    public RectTransform ErrorWidgetHideAnchor;
    public GameObject FullScreenCover;
    public GameObject LeftTopBannerPlaceHolder;
    public GameObject LeftBottomBannerPlaceHolder;
    public GameObject CenterTopBannerPlaceHolder;
    public GameObject CenterBottomBannerPlaceHolder;
    public GameObject RightTopBannerPlaceHolder;
    public GameObject RightBottomBannerPlaceHolder;
    public Transform[] SectionTransforms;

    [SerializeField]
    private GraphicRaycaster _graphicRaycaster = null;

    private const int BANNER_SCREENS_COUNT = (int)BannerPanel.Count;

    [SerializeField]
    private UIUtils.VerticalAlignment[] _bannerAlignments;
    private UIUtils.VerticalAlignment[] _currentBannerAlignments = new UIUtils.VerticalAlignment[BANNER_SCREENS_COUNT];


    /// <summary>
    /// One map per panel from Top or Bottom to the placeholder shown for that alignment; it is
    /// rebuilt on each OnEnable.
    /// </summary>
    private Dictionary<UIUtils.VerticalAlignment, GameObject>[] _banners = new Dictionary<UIUtils.VerticalAlignment, GameObject>[BANNER_SCREENS_COUNT];

    /// <summary>
    /// Changes nothing on screen until UpdateAllBanners runs and finds this value differs from the
    /// last applied alignment.
    /// </summary>
    public void EnableBanner(BannerPanel panel, UIUtils.VerticalAlignment alignment)
    {
        _bannerAlignments[(int)panel] = alignment;
    }

    private void OnEnable()
    {
        for (int i = 0; i < BANNER_SCREENS_COUNT; i++)
        {
            _banners[i] = new Dictionary<UIUtils.VerticalAlignment, GameObject>();
            _currentBannerAlignments[i] = _bannerAlignments[i];
        }

        SetBannerPlaceHolderForPanel(BannerPanel.Left, UIUtils.VerticalAlignment.Top, LeftTopBannerPlaceHolder);
        SetBannerPlaceHolderForPanel(BannerPanel.Left, UIUtils.VerticalAlignment.Bottom, LeftBottomBannerPlaceHolder);
        SetBannerPlaceHolderForPanel(BannerPanel.Center, UIUtils.VerticalAlignment.Top, CenterTopBannerPlaceHolder);
        SetBannerPlaceHolderForPanel(BannerPanel.Center, UIUtils.VerticalAlignment.Bottom, CenterBottomBannerPlaceHolder);
        SetBannerPlaceHolderForPanel(BannerPanel.Right, UIUtils.VerticalAlignment.Top, RightTopBannerPlaceHolder);
        SetBannerPlaceHolderForPanel(BannerPanel.Right, UIUtils.VerticalAlignment.Bottom, RightBottomBannerPlaceHolder);

        // Applied unconditionally here because the maps were just rebuilt, unlike
        // UpdateAllBanners, which only touches changed panels.
        for (int i = 0; i < BANNER_SCREENS_COUNT; i++)
        {
            UpdateBannersPoistion(_banners[i], _bannerAlignments[i]);
        }
    }

    private void SetBannerPlaceHolderForPanel(BannerPanel panel, UIUtils.VerticalAlignment alignment, GameObject gameObject)
    {
        int panelIndex = (int)panel;
        _banners[panelIndex][alignment] = gameObject;
    }

    private void Update()
    {
    }

    public void UpdateAllBanners()
    {
        for (int i = 0; i < BANNER_SCREENS_COUNT; i++)
        {
            if (_currentBannerAlignments[i] != _bannerAlignments[i])
            {
                UpdateBannersPoistion(_banners[i], _bannerAlignments[i]);
                _currentBannerAlignments[i] = _bannerAlignments[i];
            }
        }
    }

    /// <summary>
    /// Activates the placeholder whose key equals the alignment and deactivates every other one, so
    /// an alignment with no entry hides all of that panel's banners.
    /// </summary>
    private void UpdateBannersPoistion(Dictionary<UIUtils.VerticalAlignment, GameObject> placeHolders, UIUtils.VerticalAlignment newAlignment)
    {
        foreach (var item in placeHolders)
        {
            item.Value.SetActive(item.Key == newAlignment);
        }
    }

    public void SetAllowRaycast(bool value)
    {
        _graphicRaycaster.enabled = value;
    }
}
