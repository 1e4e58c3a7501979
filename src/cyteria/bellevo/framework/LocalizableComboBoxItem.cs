/*
 * Holds one combo-box entry: a caption, an optional sprite, a disabled flag and a select callback.
 * The constructors set any mix of these and leave the rest null or false. Setting Caption, Image
 * or IsDisabled through the properties calls OnUpdate when it is attached, so a view holding the
 * item can redraw it; the constructors never call it.
 */
using System;
using cyteria.bellevo.framework;
using UnityEngine;

namespace cyteria.bellevo.framework
{
    /// <summary>
    /// Serializable together with its private serialized fields, so Unity can store lists of items
    /// in the inspector.
    /// </summary>
    [Serializable]
    public class LocalizableComboBoxItem
    {
        [SerializeField] private string _caption;              
        public string stringID;
        [SerializeField] private Sprite _image;
        [SerializeField] private bool _isDisabled;       
        public Action OnSelect;
        /// <summary>
        /// Internal, so only code in the same assembly can attach to it; while it is null, the
        /// setters skip the call.
        /// </summary>
        internal Action OnUpdate;

        public LocalizableComboBoxItem(string caption)
        {
            _caption = caption;
        }

        public LocalizableComboBoxItem(Sprite image)
        {
            _image = image;
        }

        public LocalizableComboBoxItem(string caption, bool disabled)
        {
            _caption = caption;
            _isDisabled = disabled;
        }

        public LocalizableComboBoxItem(Sprite image, bool disabled)
        {
            _image = image;
            _isDisabled = disabled;
        }

        public LocalizableComboBoxItem(string caption, Sprite image, bool disabled)
        {
            _caption = caption;
            _image = image;
            _isDisabled = disabled;
        }

        public LocalizableComboBoxItem(string caption, Sprite image, bool disabled, Action onSelect)
        {
            _caption = caption;
            _image = image;
            _isDisabled = disabled;
            OnSelect = onSelect;
        }

        public LocalizableComboBoxItem(string caption, Sprite image, Action onSelect)
        {
            _caption = caption;
            _image = image;
            OnSelect = onSelect;
        }

        public LocalizableComboBoxItem(string caption, Action onSelect)
        {
            _caption = caption;
            OnSelect = onSelect;
        }

        public LocalizableComboBoxItem(Sprite image, Action onSelect)
        {
            _image = image;
            OnSelect = onSelect;
        }

        /// <summary>
        /// Assigning even the same value still calls OnUpdate.
        /// </summary>
        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                if (OnUpdate != null)
                {
                    OnUpdate();
                }
            }
        }

        public Sprite Image
        {
            get { return _image; }
            set
            {
                _image = value;
                if (OnUpdate != null)
                {
                    OnUpdate();
                }
            }
        }

        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                _isDisabled = value;
                if (OnUpdate != null)
                {
                    OnUpdate();
                }
            }
        }
    }
}
