/*
 * Switches between the child panels of this object, each driven by a BaseViewHandler, and keeps
 * one toggle button per panel in step. TogglePanel chooses between asking for the switcher to
 * open, asking it to close, or swapping the visible panel. ShowPanel activates the chosen child
 * and notifies panels that implement ISwitchedPanel, while HidePanel tells every handler it is
 * hidden. Update rebuilds the handler list whenever the child count changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using cyteria.bellevo.framework;

using System.Collections.Generic;

namespace Widgets
{
    public class PanelsSwitcher :  UIBehaviour
    {
        // PUBLIC
        public System.Collections.Generic.List<Toggle> PanelToggleButtons;
        public Text PanelName;
        public UnityEvent NeedShowPanel;
        public UnityEvent NeedClosePanel;

        // PRIVATE
        private List<BaseViewHandler> _panelHandlers = new List<BaseViewHandler>();
        private int _activePanelId = 0;
        bool _isShown = false;

        public void ShowPanel ()
        {
            _isShown = true;

            // Active panel
            for (int i = 0; i < _panelHandlers.Count; i++)
            {
                var panel = _panelHandlers [i];
                // Panels are matched by sibling index, while the toggles below are matched by
                // their position in PanelToggleButtons.
                panel.gameObject.SetActive (panel.transform.GetSiblingIndex () == _activePanelId);

                // Notify panels about changes
                var switchedPanel = panel as ISwitchedPanel;

                if (switchedPanel != null)
                {
                    bool newValue = panel.transform.GetSiblingIndex () == _activePanelId;
                    // Show and hide callbacks fire only when a panel's Shown state actually
                    // changes.
                    if (switchedPanel.Shown != newValue)
                    {
                        if (newValue == true)
                        {
                            PanelName.text = switchedPanel.Name;

                            panel.OnShow ();
                            panel.OnAppear ();
                        }
                        else
                        {
                            panel.OnHide ();
                            panel.OnDisappear ();
                        }
                    }
                }
            }

            // Update buttons toggles
            for (int i = 0; i < PanelToggleButtons.Count; i++)
            {
                var toggle = PanelToggleButtons [i];

                toggle.isOn = _activePanelId == i;
            }
        }

        public void HidePanel ()
        {
            _isShown = false;

            // Calls the hide callbacks on every handler but leaves their GameObjects active.
            foreach (var panelHandler in _panelHandlers)
            {
                panelHandler.OnHide ();
                panelHandler.OnDisappear ();
            }

        }
        // UNITY
        void Update ()
        {
            var rectTr = gameObject.GetComponent<RectTransform> ();

            if (rectTr.childCount != _panelHandlers.Count)
            {
                _panelHandlers.Clear ();
                for (int i = 0; i < rectTr.childCount; i++)
                {
                    var child = rectTr.GetChild (i) as RectTransform;

                    BaseViewHandler handler = child.gameObject.GetComponent<BaseViewHandler> ();

                    if (handler != null)
                    {
                        _panelHandlers.Add (handler);
                    }

                    var switchedPanel = handler as ISwitchedPanel;

                    if (switchedPanel != null)
                    {
                        // Child i is given toggle i, so PanelToggleButtons needs at least as many
                        // entries as there are children.
                        switchedPanel.SetButtonObject (PanelToggleButtons [i].gameObject);
                    }
                }
            }
        }

        public void TogglePanel (int panelId)
        {
            // Only stores the id; showing is left to listeners of NeedShowPanel.
            if (_isShown == false)
            {
                _activePanelId = panelId;
                NeedShowPanel.Invoke ();
            }
            else if (PanelToggleButtons [_activePanelId].isOn == false)
            {
                // The active panel's toggle has been turned off, so closing is requested.
                NeedClosePanel.Invoke ();
            }
            else if (PanelToggleButtons [_activePanelId].isOn == true && _isShown == true && _activePanelId != panelId)
            {
                // Swaps panels directly while open; picking the panel that is already active
                // matches no branch and changes nothing.
                _activePanelId = panelId;
                ShowPanel ();
            }
        }
    }


}
