/*
 * Lets code drive a uGUI Selectable as if it were pointed at. Enter/Exit and Down/Up forward
 * synthetic pointer calls for the hover and pressed visuals. Click runs the subclass confirm
 * action only when the Selectable is enabled and interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace GalvaRio.CustomInput.Wrapper
{
    [RequireComponent(typeof(Selectable))]
    public class SelectableWrapper : MonoBehaviour
    {
        protected Selectable m_Selectable;
        protected Selectable selectable => GetSelectable();

        Selectable GetSelectable()
        {
            // Fetched lazily, so subclasses can use it from their own Awake.
            if (m_Selectable == null)
            {
                m_Selectable = GetComponent<Selectable>();
            }

            return m_Selectable;
        }

        protected virtual void Awake()
        {
        }

        public void Click()
        {
            if (selectable.enabled && selectable.IsInteractable())
                PerformConfirm();
        }

        protected virtual void PerformConfirm()
        {
        }

        public virtual void Enter()
        {
            selectable.OnPointerEnter(null);
        }

        public virtual void Exit()
        {
            selectable.OnPointerExit(null);
        }

        public virtual void Down()
        {
            var eventData = new PointerEventData(EventSystem.current);
            eventData.button = PointerEventData.InputButton.Left;
            // Down and Up only change the pressed state; neither calls OnPointerClick, so a
            // confirm happens only through Click.
            selectable.OnPointerDown(eventData);
        }

        public virtual void Up()
        {
            var eventData = new PointerEventData(EventSystem.current);
            eventData.button = PointerEventData.InputButton.Left;
            selectable.OnPointerUp(eventData);
        }
    }
}
