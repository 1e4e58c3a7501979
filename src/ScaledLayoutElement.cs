using UnityEngine;
using UnityEngine.UI;

// To get dependent width and height, you're recommended
// to use LayoutElement component alone without any
// other layout components(Layout Group and Layout
// Element don't mix well)
// add this component if you need proportional change
// in the component size
[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class ScaledLayoutElement : LayoutElement
{
	public Vector2 Scale
	{
		// The RectTransform's own local scale is applied to the sizes this element reports.
		get { return (Vector2)transform.AsRectTransform().localScale; }
	}
	public override float minWidth
	{
		get { return MulIfEnabled(base.minWidth, Scale.x); }
		set { base.minWidth = value; }
	}
	public override float minHeight
	{
		get { return MulIfEnabled(base.minHeight, Scale.y); }
		set { base.minHeight = value; }
	}
	public override float preferredWidth
	{
		get { return MulIfEnabled(base.preferredWidth, Scale.x); }
		set { base.preferredWidth = value; }
	}
	public override float preferredHeight
	{
		get { return MulIfEnabled(base.preferredHeight, Scale.y); }
		set { base.preferredHeight = value; }
	}
	private float MulIfEnabled(float b, float s)
	{
		// Negative values mean "not set" in LayoutElement and are passed through unscaled.
		// Example: preferredWidth 100 at scale 0.5 reports 50; -1 stays -1.
		return b >= 0 ? b * s : b;
	}
}
