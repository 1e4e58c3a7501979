/*
 * Grid layout that, when fit-width is on and the row count is fixed, sizes cells so the columns
 * fill the rect's width. Width is capped at _maxCellSize.x, and height follows that size's aspect
 * ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutGroupScalable : GridLayoutGroup
{
	[SerializeField]
	private bool _fitWidth = false;

	[SerializeField]
	private Vector2 _maxCellSize = Vector2.zero;

	public override void CalculateLayoutInputHorizontal()
	{
		if (_fitWidth && constraint == Constraint.FixedRowCount)
		{
			int columns = Mathf.CeilToInt((float) rectChildren.Count / m_ConstraintCount - 0.001f);
			float x = (rectTransform.rect.size.x + spacing.x - padding.horizontal ) / columns - spacing.x;
			x = x > _maxCellSize.x ? _maxCellSize.x : x;
			float y = _maxCellSize.y / _maxCellSize.x * x;

			cellSize = new Vector2(x, y);
		}

		base.CalculateLayoutInputHorizontal();
	}
}
