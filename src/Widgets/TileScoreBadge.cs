/*
 * A badge that shows a score in a coloured image for a grid cell. It is taken from ResourceCache
 * by prefab path in Create and handed back in Remove. SetScore shows the image with the number and
 * ResetScore hides it. GridPostion is only stored for callers to read.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Widgets
{
    [RequireComponent(typeof(RectTransform))]
    public class TileScoreBadge : UIBehaviour
    {
        [System.NonSerialized]
        private RectTransform _rectTransform;

        [System.NonSerialized]
        private Utils.Point _gridPostion;

        public Utils.Point GridPostion
        {
            get
            {
                return _gridPostion;
            }
            set
            {
                _gridPostion = value;
            }
        }

        public Image ScoreImage;
        public Text ScoreText;

        private const string tileScorePrefabName = "Prefabs/UI/Widgets/TileScoreBadge";

        public RectTransform RectTransform
        {
            get
            {
                if(_rectTransform == null)
                {
                    _rectTransform = transform as RectTransform;
                }
                return _rectTransform;
            }
        }

        public void SetScore(int score, Color color)
        {
            if (ScoreImage != null)
            {
                // Both the GameObject and the component are switched on, because ResetScore
                // deactivates the GameObject.
                ScoreImage.gameObject.SetActive(true);
                ScoreImage.enabled = true;
                ScoreImage.color = color;
                if (ScoreText != null)
                {
                    // The text is updated only when ScoreImage is assigned.
                    ScoreText.text = score.ToString();
                }
            }
        }

        public void ResetScore()
        {
            if (ScoreImage != null)
            {
                ScoreImage.gameObject.SetActive(false);
            }
        }

        public void Remove()
        {
            // The object is handed back to ResourceCache rather than destroyed.
            ResourceCache.Instance.PutBack(gameObject);
        }

        public static TileScoreBadge Create()
        {
            // The result is used without a null check, so the cache must return an object for this
            // path.
            GameObject gameObject = ResourceCache.Instance.GetFromCache(tileScorePrefabName);
            gameObject.name = "TileScoreBadge";
            TileScoreBadge tileBadge = gameObject.GetComponent<TileScoreBadge>();
            return tileBadge;
        }
    }
}
