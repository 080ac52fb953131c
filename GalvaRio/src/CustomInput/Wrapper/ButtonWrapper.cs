/*
 * A confirm from SelectableWrapper.Click invokes the Button's onClick listeners directly, without
 * a pointer click event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GalvaRio.CustomInput.Wrapper
{
    [RequireComponent(typeof(Button))]
    public class ButtonWrapper : SelectableWrapper
    {
        private Button button => (Button) selectable;

        protected override void PerformConfirm()
        {
            base.PerformConfirm();

            button.onClick.Invoke();
        }
    }
}
