/*
 * Lays out the rect children in one row or column, scaling sizes by localScale. The
 * CalculateLayoutInput methods use CalcAlongAxis to sum the children's sizes along the stacking
 * axis, or take their maximum across it, and store the totals. The SetLayout methods then read
 * those totals back to size and place each child. Sizes reported to the parent are multiplied by
 * the group's own scale. Each child's rect is divided by the child's scale, so its scaled
 * footprint fills its slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScaledOrientatedLayoutGroup : LayoutGroup
{
	public enum OrientationType
	{
		Horizontal,
		Vertical
	}
	[SerializeField]
	protected float _spacing;

	public float Spacing
	{
		get { return _spacing; }
		set { SetProperty(ref _spacing, value); }
	}

	[SerializeField]
	protected bool _childForceExpandWidth = true;

	public bool ChildForceExpandWidth
	{
		get { return _childForceExpandWidth; }
		set { SetProperty(ref _childForceExpandWidth, value); }
	}

	[SerializeField]
	protected bool _childForceExpandHeight = true;

	public bool ChildForceExpandHeight
	{
		get { return _childForceExpandHeight; }
		set { SetProperty(ref _childForceExpandHeight, value); }
	}

	[SerializeField]
	protected OrientationType _type = OrientationType.Vertical;

	public OrientationType Type
	{
		get { return _type; }
		set { SetProperty(ref _type, value); }
	}

	public bool IsVertical
	{
		get { return _type == OrientationType.Vertical; }
	}

	public bool IsHorisontal
	{
		get { return _type == OrientationType.Horizontal; }
	}

	public Vector2 Scale
	{
		get { return (Vector2)rectTransform.localScale; }
	}

	public override float minWidth
	{
		get { return MulIfEnabled(base.minWidth, Scale.x); }
	}
	public override float minHeight
	{
		get { return MulIfEnabled(base.minHeight, Scale.y); }
	}
	public override float preferredWidth
	{
		get { return MulIfEnabled(base.preferredWidth, Scale.x); }
	}
	public override float preferredHeight
	{
		get { return MulIfEnabled(base.preferredHeight, Scale.y); }
	}
	/// <summary>
	/// Negative sizes mean "not set" to the layout system, so they pass through unscaled; for
	/// example, -1 stays -1, while 100 with scale 0.5 becomes 50.
	/// </summary>
	private float MulIfEnabled(float b, float s)
	{
		return b >= 0 ? b * s : b;
	}
	/// <summary>
	/// Called by the layout system to calculate the horizontal layout size.
	/// Also see ILayoutElement
	/// </summary>
	public override void CalculateLayoutInputHorizontal()
	{
		// The base call rebuilds the rectChildren list that every later pass iterates, so this
		// horizontal pass has to run before the others.
		base.CalculateLayoutInputHorizontal();
		CalcAlongAxis(0, IsVertical);
	}

	/// <summary>
	/// Called by the layout system to calculate the vertical layout size.
	/// Also see ILayoutElement
	/// </summary>
	public override void CalculateLayoutInputVertical()
	{
		// There is no base call here: this pass relies on the rectChildren list already filled by
		// the horizontal pass, which the layout system runs first.
		CalcAlongAxis(1, IsVertical);
	}

	/// <summary>
	/// Called by the layout system
	/// Also see ILayoutElement
	/// </summary>
	public override void SetLayoutHorizontal()
	{
		SetChildrenAlongAxis(0, IsVertical);
	}

	/// <summary>
	/// Called by the layout system
	/// Also see ILayoutElement
	/// </summary>
	public override void SetLayoutVertical()
	{
		SetChildrenAlongAxis(1, IsVertical);
	}

	/// <summary>
	/// Calculates the minimum, preferred and flexible sizes along the given axis.
	/// </summary>
	protected void CalcAlongAxis(int axis, bool isVertical)
	{
		float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
		float totalMin = combinedPadding;
		float totalPreferred = combinedPadding;
		float totalFlexible = 0;

		// True on the cross axis (for example, the width of a vertical group), where the group is
		// as large as its largest child; false on the stacking axis, where child sizes add up.
		bool opposite = (isVertical ^ (axis == 1));  // XOR

		for (int i = 0; i < rectChildren.Count; i++)
		{
			RectTransform child = rectChildren[i];
			float min = LayoutUtility.GetMinSize(child, axis);
			float preferred = LayoutUtility.GetPreferredSize(child, axis);
			float flexible = LayoutUtility.GetFlexibleSize(child, axis);

			if (axis == 0 ? ChildForceExpandWidth : ChildForceExpandHeight)
			{
				// Forcing expansion gives every child a flexible weight of at least 1, so spare
				// space is shared even among children that ask for none.
				flexible = Mathf.Max(flexible, 1);
			}

			if (opposite)
			{
				totalMin = Mathf.Max(min + combinedPadding, totalMin);
				totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
				totalFlexible = Mathf.Max(flexible, totalFlexible);
			}
			else
			{
				totalMin += min + Spacing;
				totalPreferred += preferred + Spacing;
				totalFlexible += flexible;
			}
		}

		// Every child added one Spacing after itself, so one is taken back: three children of
		// preferred size 50 with spacing 10 give 180 - 10 = 170.
		if (!opposite && rectChildren.Count > 0)
		{
			totalMin -= Spacing;
			totalPreferred -= Spacing;
		}

		totalPreferred = Mathf.Max(totalMin, totalPreferred);
		SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
	}

	/// <summary>
	/// Widens the slot by 1/scale and moves pos left by the pivot share of the growth, so the
	/// scaled child still covers pos..pos+size. For example, scale 0.5, size 100 and pivot 0.5 give
	/// size 200 and pos - 50. The y pivot is flipped because pos runs down from the top. A scale of
	/// 0 skips the adjustment to avoid dividing by zero.
	/// </summary>
	private void SetChildAlongAxisScaled(RectTransform rect, int axis, float pos, float size)
	{
		float pivotOffset = axis == 0 ? rect.pivot.x : (1 - rect.pivot.y);
		float scale = axis == 0 ? rect.localScale.x : rect.localScale.y;
		if (scale != 0)
		{
			float scaleFactor = 1 / scale;
			pos -= size * pivotOffset * (scaleFactor - 1);
			size *= scaleFactor;
		}

		base.SetChildAlongAxis(rect, axis, pos, size);
	}

	/// <summary>
	/// Used by the Layout system.
	/// </summary>
	protected void SetChildrenAlongAxis(int axis, bool isVertical)
	{
		float size = rectTransform.rect.size[axis];
		bool opposite = (isVertical ^ (axis == 1));
		if (opposite)
		{
			float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
			for (int i = 0; i < rectChildren.Count; i++)
			{
				RectTransform child = rectChildren[i];
				float min = LayoutUtility.GetMinSize(child, axis);
				float preferred = LayoutUtility.GetPreferredSize(child, axis);
				float flexible = LayoutUtility.GetFlexibleSize(child, axis);

				if (axis == 0 ? ChildForceExpandWidth : ChildForceExpandHeight)
				{
					flexible = Mathf.Max(flexible, 1);
				}

				// A child with flexible size may grow to the full container size; otherwise it is
				// capped at its preferred size. It never goes below its min.
				float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
				float startOffset = GetStartOffset(axis, requiredSpace);
				SetChildAlongAxisScaled(child, axis, startOffset, requiredSpace);
			}
		}
		else
		{
			float pos = (axis == 0 ? padding.left : padding.top);
			// With nothing flexible and room to spare, the whole run of children is shifted
			// according to childAlignment instead of starting at the padding edge.
			if (GetTotalFlexibleSize(axis) == 0 && GetTotalPreferredSize(axis) < size)
			{
				pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
			}

			float minMaxLerp = 0;
			// When the container lies between the total min and the total preferred size, each
			// child gets the same fraction of the way from its min to its preferred size.
			if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
			{
				minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
			}

			float scaleFactor = 0;
			// Space beyond the total preferred size is shared out per unit of flexible weight:
			// size 300, preferred 200 and total weight 2 give 50 for each weight unit.
			if (size > GetTotalPreferredSize(axis) && GetTotalFlexibleSize(axis) > 0)
			{
				scaleFactor = (size - GetTotalPreferredSize(axis)) / GetTotalFlexibleSize(axis);
			}

			for (int i = 0; i < rectChildren.Count; i++)
			{
				RectTransform child = rectChildren[i];
				float min = LayoutUtility.GetMinSize(child, axis);
				float preferred = LayoutUtility.GetPreferredSize(child, axis);
				float flexible = LayoutUtility.GetFlexibleSize(child, axis);

				if (axis == 0 ? ChildForceExpandWidth : ChildForceExpandHeight)
				{
					flexible = Mathf.Max(flexible, 1);
				}

				float childSize = Mathf.Lerp(min, preferred, minMaxLerp);
				childSize += flexible * scaleFactor;
				SetChildAlongAxisScaled(child, axis, pos, childSize);
				pos += childSize + Spacing;
			}
		}
	}
}
