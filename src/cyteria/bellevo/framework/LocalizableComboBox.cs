using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace cyteria.bellevo.framework
{
    /// <summary>
    /// Combo box whose entries are LocalizableComboBoxItems; the string manager replaces each
    /// entry's caption with the text of its stringID. The caption and image of the selected entry
    /// are shown on the combo button.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class LocalizableComboBox : MonoBehaviour
    {
        [SerializeField] private List<LocalizableComboBoxItem> _items = new List<LocalizableComboBoxItem>();
        [SerializeField] private int _selectedIndex;
        [SerializeField] private Text _caption;
        [SerializeField] private Image _image;

        public List<LocalizableComboBoxItem> Items
        {
            get { return _items; }
            set
            {
                _items = value ?? new List<LocalizableComboBoxItem>();
                foreach (var item in _items)
                {
                    item.OnUpdate = Refresh;
                }
                Refresh();
            }
        }

        /// <summary>
        /// Selecting an entry runs its OnSelect; an index with no entry shows an empty button.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                Refresh();

                var item = SelectedItem;
                if (item != null && item.OnSelect != null)
                {
                    item.OnSelect();
                }
            }
        }

        private LocalizableComboBoxItem SelectedItem
        {
            get { return _selectedIndex >= 0 && _selectedIndex < _items.Count ? _items[_selectedIndex] : null; }
        }

        private void Awake()
        {
            Items = _items;
        }

        private void Refresh()
        {
            var item = SelectedItem;
            if (_caption != null)
            {
                _caption.text = item != null ? item.Caption : string.Empty;
            }
            if (_image != null)
            {
                _image.sprite = item != null ? item.Image : null;
            }
        }
    }
}
