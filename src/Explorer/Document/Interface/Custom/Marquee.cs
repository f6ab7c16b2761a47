/*
 * Scrolls a single label sideways inside the element's rect when the label is wider than the rect,
 * and keeps it still at x 0 when it fits. Update measures the label, picks a velocity from one of
 * two modes and moves the label offset by velocity times frame time. In loop mode the label runs
 * left without end and wraps around. In ping-pong mode it bounces between its two edge positions.
 * Both modes pause for pauseLength seconds at the turning points. Render clips the label to the
 * rect and, in loop mode, draws a trailing copy.
 */
using EcmaScript;
using Common.Time;
using Common.Xml;
using UnityEngine;

namespace Explorer.Document.Interface.Custom
{
    public class Marquee : FloatingContentElement
    {
        [ExposedMember] public float speed = 10f;
        [ExposedMember] public float pauseLength = 1;
        /// <summary>
        /// Used only by ping-pong mode: -1 moves the label left, 1 moves it right.
        /// </summary>
        private float direction = -1;
        /// <summary>
        /// Label rectangle relative to the element; its x is the scroll position, 0 or negative
        /// while scrolling.
        /// </summary>
        private Rect rectOffset;
        private float velocity;
        private Vector2 labelSize = Vector2.zero;
        [ExposedMember] public bool isLoop = false;
        /// <summary>
        /// Seconds left in the current pause; while it is positive both modes return a velocity of
        /// 0.
        /// </summary>
        private float pauseTimer;

        public Marquee(string id, Document parentDocument, Element parent) : base(id, parentDocument, parent)
        {
            this.rectOffset = new Rect(0, 0, 0, 0);
        }

        #region Parser

        public static Marquee Parse(XmlElement rootElem, Document parentDocument, Element parentElement)
        {
            string newId = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
            Marquee result = new Marquee(newId, parentDocument, parentElement);
            result.Parse(rootElem);
            if (newId != string.Empty)
            {
                parentDocument.AddToDocument(result);
            }
            return result;
        }

        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
                if (rootElem.HasAttr("speed"))
                {
                    speed = XmlParser.ParseFloatAttribute("speed", rootElem, speed);
                }
                if (rootElem.HasAttr("loop"))
                {
                    isLoop = XmlParser.ParseBoolAttribute("loop", rootElem, isLoop);
                }
                if (rootElem.HasAttr("pauseLength"))
                {
                    pauseLength = XmlParser.ParseFloatAttribute("pauseLength", rootElem, pauseLength);
                }
                base.Parse(rootElem);
            }
        }

        #endregion

        #region Update & Render

        public override void Update()
        {
            float dt = DeltaTimeManager.dt;
            base.Update();

            if (_isEnabled)
            {
                // Measures the label with the element's style, or with an unstyled one, to tell
                // whether it overflows the rect.
                labelSize = (style ?? GUIStyle.none).CalcSize(_contentComponent.content);

                if (labelSize.x > _rectComponent.width)
                {
                    if (isLoop)
                    {
                        velocity = LoopMarquee();
                    }
                    else
                    {
                        velocity = PingPongMarquee();
                    }

                    rectOffset.x += velocity * dt;
                }
                else
                {
                    // A label that fits is pinned at x 0 with the pause primed, so if it later
                    // overflows, scrolling starts after a full pause.
                    pauseTimer = pauseLength;
                    rectOffset.x = 0;
                }
                rectOffset.width = labelSize.x;
                rectOffset.height = _rectComponent.rect.height;
            }
        }

        /// <summary>
        /// The label height serves as the gap before the repeated copy; with a 300 by 20 label, x
        /// wraps back to 0 once it reaches -320, and a pause starts.
        /// </summary>
        private float LoopMarquee()
        {
            float dt = DeltaTimeManager.dt;
            if (rectOffset.x <= -(labelSize.x + labelSize.y))
            {
                rectOffset.x = 0;
                pauseTimer = pauseLength;
            }

            if (pauseTimer <= 0)
            {
                return -1f * speed;
            }
            else
            {
                pauseTimer -= dt;
                return 0f;
            }
        }

        /// <summary>
        /// Bounces between x 0 and the point where the label's right edge meets the rect's right
        /// edge, which is between 0 and -100 for a 300 wide label in a 200 wide rect. Reaching
        /// either end sets the direction and starts a pause, and that frame still returns the new
        /// velocity.
        /// </summary>
        private float PingPongMarquee()
        {
            float dt = DeltaTimeManager.dt;
            if (pauseTimer <= 0)
            {
                if (rectOffset.x <= -labelSize.x + _rectComponent.width)
                {
                    direction = 1f;
                    pauseTimer = pauseLength;
                }
                else if (rectOffset.x >= 0)
                {
                    direction = -1f;
                    pauseTimer = pauseLength;
                }

                return speed * direction;
            }
            else
            {
                pauseTimer -= dt;

                return 0f;
            }
        }

        public override void Render()
        {
            if (_isEnabled)
            {
                SetColor();
                // The unstyled group clips the label to the element rect, and rectOffset is
                // relative to it.
                GUI.BeginGroup(_rectComponent.rect, GUIStyle.none);
                if (style == null)
                {
                    GUI.Label(rectOffset, _contentComponent.content);
                }
                else
                {
                    GUI.Label(rectOffset, _contentComponent.content, style);
                }

                if (labelSize.x > _rectComponent.width && isLoop)
                {
                    // The copy is drawn one label width plus the gap to the right, so when x wraps
                    // from -320 to 0 the copy was already at 0 and the jump cannot be seen; x is
                    // restored afterwards.
                    rectOffset.x += labelSize.x + labelSize.y;
                    if (style == null)
                    {
                        GUI.Label(rectOffset, _contentComponent.content);
                    }
                    else
                    {
                        GUI.Label(rectOffset, _contentComponent.content, style);
                    }
                    rectOffset.x -= labelSize.x + labelSize.y;
                }
                GUI.EndGroup();
            }
        }

        #endregion

    }
}
