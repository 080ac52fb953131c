/*
 * Scrolls a ScrollRect at a set speed without real input: while the component is enabled, a
 * coroutine feeds the current speed to ScrollRect.OnScroll as a scroll delta after every fixed
 * update. SpeedScroll, AutoScrollUp and AutoScrollDown only store the speed. Scrolling therefore
 * continues until StopScroll sets the speed to zero and halts the rect's inertia.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

namespace GalvaRio.CustomInput.Wrapper
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectWrapper : MonoBehaviour
    {
        [SerializeField]
        private Vector2 defaultSpeed = new Vector2(1f, 1f);
        protected ScrollRect m_ScrollRect;
        private Coroutine scrollCoroutine;
        private Vector2 speed;
        private WaitForFixedUpdate fixedUpdate;

        protected ScrollRect scrollRect {
            get {
                if (m_ScrollRect == null)
                    m_ScrollRect = GetComponent<ScrollRect>();
                return m_ScrollRect;
            }
        }

        private void Start()
        {
            fixedUpdate = new WaitForFixedUpdate();
        }

        private void OnEnable()
        {
            // OnEnable runs before Start on the first enable, so the first wait yields a
            // still-null fixedUpdate and lasts one frame; later waits use the WaitForFixedUpdate.
            scrollCoroutine = StartCoroutine(SpeedScroll_Keep());
        }

        private void OnDisable()
        {
            StopCoroutine(scrollCoroutine);
        }

        public void AutoScrollUp()
        {
            SpeedScroll(new Vector2(0, defaultSpeed.y));
        }

        public void AutoScrollDown()
        {
            SpeedScroll(new Vector2(0, -defaultSpeed.y));
        }

        public void Drag()
        {
        }

        public void SpeedScroll(Vector2 newSpeed)
        {
            speed = newSpeed;
        }

        public void StopScroll()
        {
            speed = Vector2.zero;

            // StopMovement clears any velocity left over from earlier scroll events.
            scrollRect.StopMovement();
        }

        private IEnumerator SpeedScroll_Keep()
        {
            while (true)
            {
                var eventdata = new PointerEventData(EventSystem.current);
                eventdata.scrollDelta = speed;
                scrollRect.OnScroll(eventdata);

                yield return fixedUpdate;
            }
        }
    }
}
