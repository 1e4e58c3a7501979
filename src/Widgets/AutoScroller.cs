/*
 * Scrolls content horizontally inside this RectTransform every frame while enabled. With only
 * _content set, content wider than the container moves left at _speed units per second and wraps
 * back in from the right. Content that fits is held still, placed by its pivot. When _content2 is
 * also set, it trails the first content by a gap of _space times the container width. It is active
 * only while the first content overflows.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Game;
using cyteria.bellevo.framework;

namespace Widgets
{
    [RequireComponent(typeof(RectTransform))]
    public class AutoScroller : UIBehaviour
    {
        [SerializeField]
        RectTransform _content;
        [SerializeField]
        RectTransform _content2;
        [SerializeField]
        float _speed = 10;
        /// <summary>
        /// Gap between the two contents as a fraction of container width, clamped to 0..1 when
        /// used.
        /// </summary>
        [SerializeField]
        float _space = 0.5f; 
        /// <summary>
        /// Set in OnEnable and cleared in OnDisable; Update does nothing while it is false.
        /// </summary>
        [System.NonSerialized]
        bool _active;
        [System.NonSerialized]
        RectTransform _rectTransform;

        RectTransform rectTransform
        {
            get
            {
                if (_rectTransform == null)
                {
                    _rectTransform = transform as RectTransform;
                }
                return _rectTransform;
            }
        }

        public bool Active
        {
            get
            {
                return _active;
            }
        }

        public float Speed
        {
            get
            {
                return _speed;
            }
            set
            {
                _speed = value;
            }
        }

        public RectTransform ScrollRect
        {
            get
            {
                return _content;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _active = true;

        }

        protected override void OnDisable()
        {
            _active = false;
            base.OnDisable();
        }

        void ScrollOneContent()
        {
            Rect rectLimit = rectTransform.rect;
            Bounds limitBounds = new Bounds(rectLimit.center, rectLimit.size);
            float limitWidth = rectLimit.width;

            Rect rectCont = _content.rect;
            Bounds contBounds = new Bounds(rectCont.center, rectCont.size);
            float contWidth = rectCont.width;

            Vector3 contPos = _content.localPosition;
            if (contWidth > limitWidth)
            {
                // startPosition cancels both rects' own offsets, so x = startPosition puts the
                // content's left edge on the container's left edge; finishPosition is one content
                // width further left.
                float startPosition = limitBounds.min.x - contBounds.min.x;
                float finishPosition = startPosition - contWidth;

                // Scaled by frame time, e.g. speed 10 at 0.02 s per frame moves 0.2 units.
                float changePosition = _speed * Time.deltaTime;
                contPos.x -= changePosition;

                if (contPos.x < finishPosition)
                {
                    // Once fully past the left edge, the content restarts at startPosition +
                    // limitWidth, just beyond the right edge, plus the distance it overshot.
                    contPos.x = finishPosition - contPos.x + startPosition + limitWidth;
                }
            }
            else
            {
                // The free width is split by pivot.x, e.g. container 400, content 300 and pivot
                // 0.5 place it 50 in from the left.
                contPos.x = limitBounds.min.x - contBounds.min.x + (limitWidth - contWidth) * _content.pivot.x;
            }

            if (_content.localPosition != contPos)
            {
                _content.localPosition = contPos;
            }
        }

        void ScrollTwoContents()
        {
            float space = FloatExtensions.Clamp(_space, 0f, 1f);

            Rect rectLimit = rectTransform.rect;
            Bounds limitBounds = new Bounds(rectLimit.center, rectLimit.size);
            float limitWidth = rectLimit.width;

            Rect rectCont = _content.rect;
            Bounds contBounds = new Bounds(rectCont.center, rectCont.size);
            float contWidth = rectCont.width;

            Rect rectCont2 = _content2.rect;
            Bounds cont2Bounds = new Bounds(rectCont2.center, rectCont2.size);
            float cont2Width = rectCont2.width;

            Vector3 contPos = _content.localPosition;
            Vector3 cont2Pos = _content2.localPosition;
            if(contWidth > limitWidth)
            {
                float startPosition = limitBounds.min.x;
                // Here startPosition is the container's left edge, and content one wraps once its
                // right edge, (1 - pivot.x) widths right of its position, passes it.
                float finishPosition = startPosition - (1f - _content.pivot.x) * contWidth;

                float changePosition = _speed * Time.deltaTime;
                contPos.x -= changePosition;

                if (contPos.x < finishPosition)
                {
                    contPos.x = finishPosition - contPos.x + startPosition + (_content.pivot.x) * contWidth + limitWidth * space;
                }

                // Content two starts one gap after content one's right edge. E.g. position 0,
                // width 600, both pivots 0.5, content two width 400, container 400 and space 0.5
                // give 0 + 300 + 200 + 200 = 700.
                cont2Pos.x = contPos.x + (1f - _content.pivot.x) * contWidth + (_content2.pivot.x) * cont2Width + limitWidth * space;
                if (!_content2.gameObject.activeSelf)
                {
                    _content2.SetGameObjectActive(true);
                }
            }
            else
            {
                contPos.x = limitBounds.min.x - contBounds.min.x + (limitWidth - contWidth) * _content.pivot.x;
                cont2Pos = contPos;
                if (_content2.gameObject.activeSelf)
                {
                    _content2.SetGameObjectActive(false);
                }
            }

            if(_content.localPosition != contPos)
            {
                _content.localPosition = contPos;
            }

            if(_content2.localPosition != cont2Pos)
            {
                _content2.localPosition = cont2Pos;
            }
        }
        
        protected virtual void Update()
        {
            if (Active && _content != null)
            {
                if(_content2 != null)
                {
                    ScrollTwoContents();
                }
                else
                {
                    ScrollOneContent();
                }
            }
        }
    }
}
