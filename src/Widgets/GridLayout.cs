/*
 * Parents RectTransforms here and places them in a grid, filling each row left to right in call
 * order.
 */
using UnityEngine;

namespace Widgets
{
    public class GridLayout : MonoBehaviour
    {
        public int ColumnsCount = 7;
        public float CellHeight = 30;
        public float CellWidth = 30;
        public float Space = 10;

        int _cellCounter = 0;

        public void AddCell(RectTransform transform)
        {
            // ColumnsCount must be above zero. Example: counter 9 with 7 columns gives row 1,
            // column 2, so left inset 80 and top inset 40 with the defaults.
            int i = _cellCounter / ColumnsCount;
            int j = _cellCounter - i * ColumnsCount;

            transform.SetParent(gameObject.GetComponent<RectTransform>());
            transform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, (CellWidth + Space) * j, CellWidth);
            transform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, (CellHeight + Space) * i, CellHeight);

            _cellCounter++;
        }
    }
}
