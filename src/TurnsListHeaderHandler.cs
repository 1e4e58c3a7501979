/*
 * Scene-side handler for a turns list header: clicks go to its TurnsListHeaderView when one is
 * bound, and RefreshView refreshes only Background and Header.
 */
using cyteria.bellevo.framework;
using UnityEngine;

public class TurnsListHeaderHandler : BaseViewHandler
{
    public Transform Background;
    public Transform ListPlaceHolder;
    public Transform Header;

    public TurnsListHeaderHandler()
    {
    }

    public TurnsListHeaderView HeaderView
    {
        get { return View as TurnsListHeaderView; }
    }

    public void OnClick()
    {
        if (HeaderView != null)
        {
            HeaderView.OnClick();
        }
    }

    public override void RefreshView()
    {
        RefreshViewTransform(Background);
        RefreshViewTransform(Header);
    }
} 
