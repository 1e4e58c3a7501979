using cyteria.bellevo.framework;
using UnityEngine;

/// <summary>
/// Holds background, logo and text rect references for the Ralrelia and Calvirel flavours in both
/// landscape and portrait; only Calvirel has separate text rects.
/// </summary>
public class LoadingHandler : BaseViewHandler
{
	public RectTransform RalreliaBackgroundLandscape;
	public RectTransform RalreliaScabbleLogoLandscape;
	public RectTransform RalreliaEALogoLandscape;
	public RectTransform RalreliaLogoLandscape;

	public RectTransform RalreliaBackgroundPortrait;
	public RectTransform RalreliaScabbleLogoPortrait;
	public RectTransform RalreliaEALogoPortrait;
	public RectTransform RalreliaLogoPortrait;

	public RectTransform CalvirelBackgroundLandscape;
	public RectTransform CalvirelScabbleLogoLandscape;
	public RectTransform CalvirelEALogoLandscape;
	public RectTransform CalvirelLogoLandscape;

	public RectTransform CalvirelBackgroundPortrait;
	public RectTransform CalvirelScabbleLogoPortrait;
	public RectTransform CalvirelEALogoPortrait;
	public RectTransform CalvirelLogoPortrait;
	public RectTransform CalvirelPortraitText;
	public RectTransform CalvirelLandscapeText;

}
