/*
 * Shows one chat row: time, text, a bubble styled as player or opponent, a pooled avatar widget
 * named after the sender, and a user icon downloaded from a URL. SetMessageInfo fills the row and
 * places the bubble inside a horizontal layout. It takes an avatar from the ResourceCache pool
 * and, when a URL is given, registers the row with WebImageCache. WebImageCache later calls
 * TextureUpdated with the texture, which swaps in the sprite and returns the avatar to the pool.
 * OnDestroy removes any request the row has made.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;
using Network;

namespace Widgets {
    public class ChatMessage : MonoBehaviour, IWebImageHolder {
        public Text DateText;
        public Text MessageText;
        public Image UserIcon;
        public GameObject Bubble;
        public Image PlayerBubble;
        public Image OpponentBubble;
        [SerializeField] private UIAvatarScrabble _avatarScrabblePrefab;
        [SerializeField] private RectTransform _avatarPlaceholder;
        private UIAvatarScrabble _avatarScrabble;
        /// <summary>
        /// Records that the row has registered with WebImageCache at least once, so RemoveRequests
        /// runs only after a request exists.
        /// </summary>
        private bool _requested;

        /// <summary>
        /// This centre pivot is used for every sprite built from a downloaded texture.
        /// </summary>
        private static readonly Vector2 _defaultPivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Plain message data. Only Text and Icon can change after construction.
        /// </summary>
        public class ChatMessageInfo {
            public ChatMessageInfo(string username, string text, string time, string spriteUrl, ChatMessageLayout layout) {
                Username = username;
                Text = text;
                Time = time;
                this.spriteURL = spriteUrl;
                Layout = layout;
            }

            public string Time { get; private set; }
            public string Text { get; private set; }
            public Sprite Icon { get; set; }
            public string spriteURL { get; private set; }
            public ChatMessageLayout Layout { get; private set; }
            public string Username { get; private set; }

            public void SetText(string text) {
                Text = text;
            }
        }

        public enum ChatMessageLayout {
            IconAfterText,
            TextAfterIcon,
        }

        public void SetMessageInfo(ChatMessageInfo value) {
            DateText.text = value.Time;
            MessageText.text = value.Text;

            // The flag is true for the IconAfterText layout. That layout shows the opponent
            // bubble, puts the bubble first and aligns the row to the upper right.
            var textAfterIcon = value.Layout == ChatMessageLayout.IconAfterText;

            this.PlayerBubble.SetGameObjectActive(!textAfterIcon);
            this.OpponentBubble.SetGameObjectActive(textAfterIcon);

            if (textAfterIcon) {
                this.Bubble.gameObject.GetComponent<RectTransform>().SetAsFirstSibling();
                this.SetChildAlignment(TextAnchor.UpperRight);
            } else {
                this.Bubble.gameObject.GetComponent<RectTransform>().SetAsLastSibling();
                this.SetChildAlignment(TextAnchor.UpperLeft);
            }

            AddAvatarScrabble(value.Username);

            if (!string.IsNullOrEmpty(value.spriteURL)) {
                UserIcon.enabled = true;
                // Shows the icon from the info, which may be null, until the download arrives.
                UserIcon.sprite = value.Icon;
                // When a row is filled again, its earlier request is removed before the new URL is
                // requested.
                if (_requested) {
                    Singleton<WebImageCache>.Instance.RemoveRequests(this);
                }
                Singleton<WebImageCache>.Instance.RequestImage(value.spriteURL, this);
                _requested = true;
            }
        }

        private void ReleaseResources() {
            // When the pool singleton is gone, the method returns without clearing the avatar
            // reference.
            if (SingletonMonoBehaviour<ResourceCache>.Instance == null) {
                return;
            }
            if (_avatarScrabble != null) {
                SingletonMonoBehaviour<ResourceCache>.Instance.PutBack(_avatarScrabble.gameObject);
                _avatarScrabble = null;
            }
        }

        private void AddAvatarScrabble(string userName) {
            // Any avatar already held goes back to the pool first, so a reused row never holds
            // two.
            ReleaseResources();
            _avatarScrabble = SingletonMonoBehaviour<ResourceCache>.Instance.GetFromCache(_avatarScrabblePrefab.gameObject).GetComponent<UIAvatarScrabble>();
            _avatarScrabble.RectTransform.SetParent(_avatarPlaceholder);
            // SetParent keeps the world transform, so local scale and position are reset. A zero
            // sizeDelta makes the avatar match the placeholder only where its anchors stretch.
            _avatarScrabble.RectTransform.localScale = Vector3.one;
            _avatarScrabble.RectTransform.anchoredPosition = Vector3.zero;
            _avatarScrabble.RectTransform.sizeDelta = Vector2.zero;
            _avatarScrabble.SetName(userName);
        }

        private void SetChildAlignment(TextAnchor alignment) {
            HorizontalLayoutGroup component = gameObject.GetComponent<HorizontalLayoutGroup>();
            if (component != null) {
                component.childAlignment = alignment;
            }
        }

        private void OnDestroy() {
            // Checking the cache for null covers the row being destroyed after the cache.
            if (_requested && Singleton<WebImageCache>.Instance != null) {
                Singleton<WebImageCache>.Instance.RemoveRequests(this);
            }
        }

        public void TextureUpdated(Texture2D texture) {
            // The sprite spans the whole texture.
            var sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), _defaultPivot);
            this.UserIcon.sprite = sprite;
            // The pooled avatar is returned once the downloaded picture is shown.
            ReleaseResources();
        }
    }
}
