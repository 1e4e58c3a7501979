/*
 * Runs a dropdown built from a panel of Toggle children and a button showing the chosen item's
 * text. The panel's active flag is the open state: the button flips it, and a selection or a click
 * elsewhere closes it. Refresh copies the checked item's LocalizableText onto the button.
 */
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

namespace cyteria.bellevo.framework
{
    [RequireComponent(typeof(RectTransform))]
    public class SimpleComboBox : MonoBehaviour
    {
        [SerializeField]
        private Transform _dropDownPanel;
        [SerializeField] private Transform _comboButton;

        public int SelectedIndex
        {
            get
            {
                // Returns the first checked child's index, or 0 when none is checked or the panel
                // is empty.
                for (int i = 0; i < _dropDownPanel.childCount; i++)
                {
                    if (_dropDownPanel.GetChild(i).GetComponent<Toggle>().isOn)
                    {
                        return i;
                    }
                }
                return 0;
            }
            set
            {
                // Checks only the child at value; an index out of range leaves all unchecked.
                for (int i = 0; i < _dropDownPanel.childCount; i++)
                {
                    _dropDownPanel.GetChild(i).GetComponent<Toggle>().isOn = i == value;
                }

                Refresh();
            }
        }

        /// <summary>
        /// Gates the click sound, so selections made before Start play none.
        /// </summary>
        private bool _started;

        private void Start()
        {
            // SelectedIndex is read again on each pass, so only the first checked child stays
            // checked, and with none checked child 0 becomes checked; for example, with children 1
            // and 3 checked, 1 stays and 3 is cleared.
            for (int i = 0; i < _dropDownPanel.childCount; i++)
            {
                _dropDownPanel.GetChild(i).GetComponent<Toggle>().isOn = i == SelectedIndex;
            }
            _started = true;
        }

        public void Update()
        {
            if (Input.GetMouseButtonDown(0) && _dropDownPanel.gameObject.activeSelf)
            {
                EventSystem eventSystem = EventSystem.current;
                var selected = eventSystem.currentSelectedGameObject;
                // Closes the panel when nothing is selected or the selection lies outside this
                // combo, then resets input for the frame so the click does not also act elsewhere.
                if (selected == null || !selected.transform.IsChildOf(transform) && selected != gameObject)
                {
                    _dropDownPanel.gameObject.SetActive(false);
                    Input.ResetInputAxes();
                }
            }
        }

        public void OnComboButtonPressed()
        {
            _dropDownPanel.gameObject.SetActive(!_dropDownPanel.gameObject.activeSelf);
        }

        public void OnItemSelected()
        {
            Refresh();

            _dropDownPanel.gameObject.SetActive(false);

            if (_started) {
                Audio.AudioSignals.Instance.Click.Send();
            }
        }

        private void Refresh()
        {
            for (int i = 0; i < _dropDownPanel.childCount; i++)
            {
                Transform t = _dropDownPanel.GetChild(i);
                // If several children are checked, the last one's text wins.
                if (t.GetComponent<Toggle>().isOn)
                {
                    _comboButton.GetComponentInChildren<LocalizableText>().text = t.FindChild("Text").GetComponent<LocalizableText>().text;
                }
            }
        }
    }
}
