/*
 * Builds a table at runtime by cloning two child templates, "RowTemplate" for rows and
 * "StringTemplate" for cells. StartTable resets the row position. Each AddRow places a new row at
 * that position and advances it by the row's height. EndTable resizes the table's height to the
 * final position. Column widths come from the LayoutElement, if any, on the matching entry in
 * Columns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
    public class Table : MonoBehaviour, ILoggable
    {
        public List<GameObject> Columns;
        
        public float StartRowPosition;
        
        public Color CellBackgroundColor;
        public Color CellBackgroundHighlightColor;
        
        public Color TextColor;
        public Color HighlightTextColor;

        /// <summary>
        /// Position for the next row. AddRow without a prior StartTable continues from wherever the
        /// last table stopped.
        /// </summary>
        private float _currentRowPosition;
        
        public void StartTable()
        {
            this._currentRowPosition = this.StartRowPosition;
        }

        /// <summary>
        /// Creates one cell per entry in Columns. Missing strings become empty cells, and extra
        /// strings are ignored.
        /// </summary>
        public void AddRow(string[] str, bool highlight)
        {
            var rowTemplate = this.gameObject.transform.Find("RowTemplate").gameObject;
            var row = GameObject.Instantiate(rowTemplate);
            row.SetActive(true);

            var rowRt = row.GetComponent<RectTransform>();
            rowRt.SetParent(this.gameObject.GetComponent<RectTransform>(), false);
            rowRt.localPosition = new Vector2(0, this._currentRowPosition);
            this._currentRowPosition += rowRt.rect.height;
            
            var stringTemplate = this.gameObject.transform.Find("StringTemplate").gameObject;
            
            var rowBgColor = highlight ? this.CellBackgroundHighlightColor : this.CellBackgroundColor;
            var rowTextColor = highlight ? this.HighlightTextColor : this.TextColor;
            
            for (var i = 0; i < this.Columns.Count; ++i)
            {
                GameObject currentElement;
                if (i < str.Length)
                {
                    currentElement = CreateString(stringTemplate, i, str[i], rowTextColor);    
                }
                else
                {
                    currentElement = CreateString(stringTemplate, i, string.Empty, rowTextColor);
                }

                if (currentElement == null)
                {
                    if (this.IsLogEnabled())
                    {
                        this.LogError("failed to create a field");
                    }
                    continue;
                }
                
                // Cell tint is the row colour multiplied by an alternating column colour: even
                // columns use the highlight background, odd columns the plain background.
                var colorFactor = i % 2 != 0 ? this.CellBackgroundColor : this.CellBackgroundHighlightColor;

                currentElement.GetComponent<Image>().color = rowBgColor * colorFactor;
                
                var elRt = currentElement.GetComponent<RectTransform>();
                elRt.SetParent(rowRt, false);
            }
        }

        private GameObject CreateString(GameObject templateObject, int columnNumber, string cellString, Color textColor)
        {
            var go = GameObject.Instantiate(templateObject);
            go.SetActive(true);
            
            var text = go.GetComponentInChildren<Text>();
            text.text = cellString;
            text.color = textColor;

            var le = this.Columns[columnNumber].GetComponent<LayoutElement>();

            // Copies only the flexible, minimum and preferred widths from the column's
            // LayoutElement.
            if (le != null)
            {
                go.AddComponent<LayoutElement>();

                var goLe = go.GetComponent<LayoutElement>();
                var columnLe = this.Columns[columnNumber].GetComponent<LayoutElement>();

                goLe.flexibleWidth = columnLe.flexibleWidth;
                goLe.minWidth = columnLe.minWidth;
                goLe.preferredWidth = columnLe.preferredWidth;    
            }
            
            return go;
        }

        public void EndTable()
        {
            // Sets the height to the accumulated row position, i.e. the start offset plus the
            // heights of all rows added.
            this.gameObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _currentRowPosition);
        }
        
        public void RemoveAllRows()
        {
            var strs = new List<GameObject>();
            // Only active children are destroyed, so any inactive children, such as the templates,
            // stay in place for later tables.
            foreach (Transform child in this.gameObject.GetComponent<RectTransform>().transform) {
                if (child.gameObject.activeSelf) strs.Add(child.gameObject);
            }
            strs.ForEach(child => Destroy(child));
        }
    }
}
