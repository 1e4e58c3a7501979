/*
 * Keeps a row of toggle dots, one per page, cloned from DotPrefab under this object. Setting
 * PageCount adds or destroys dots at the end of the list. Select switches a dot on and records its
 * index for readers of SelectedPageId.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Widgets
{
    public class PageIndicator : MonoBehaviour
    {
        // PUBLIC
        public GameObject DotPrefab;
        public int SelectedPageId
        {
            get { return _selectedPageId; }
        }
        // PRIVATE

        List<Toggle> _indicators = new List<Toggle> ();
        private int _selectedPageId = 0;

        public void Select (int selectedId)
        {
            // Out-of-range ids are ignored and leave the selection unchanged.
            if (selectedId < _indicators.Count && selectedId >= 0)
            {
                _indicators [selectedId].isOn = true;
                _selectedPageId = selectedId;
            }

        }

        public int PageCount
        {
            get
            {
                return _indicators.Count;
            }

            set
            {
                if (value < _indicators.Count)
                {
                    while (value < _indicators.Count)
                    {					
                        Toggle toglle = _indicators.Last ();
                        Destroy (toglle.gameObject);
                        // Removed from the list at once even though Destroy finishes later in the
                        // frame, which keeps the loop count correct.
                        _indicators.RemoveAt (_indicators.Count - 1);
                    }
                }
                else if (value > _indicators.Count)
                {
                    while (value > _indicators.Count)
                    {
                        GameObject go = Instantiate (DotPrefab);
                        // Passing false keeps the prefab's local layout instead of its world
                        // position.
                        go.GetComponent<RectTransform> ().SetParent (this.GetComponent<RectTransform> (), false);
                        go.SetActive (true);
                        Toggle t = go.GetComponent<Toggle> ();
                        _indicators.Add (t);
                    }
                }
                // A lone dot is always switched on, whatever was selected before.
                if (_indicators.Count == 1)
                    _indicators [0].isOn = true;
            }
        }
    }
}
