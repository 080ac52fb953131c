using UnityEngine;
using UnityEngine.UI;

namespace GalvaRio.CustomInput.Wrapper
{
    [RequireComponent(typeof(Toggle))]
    public class ToggleWrapper : SelectableWrapper
    {
        private Toggle toggle => (Toggle) selectable;
        
        protected override void PerformConfirm()
        {
            base.PerformConfirm();

            // Assigning isOn raises onValueChanged, so listeners run as for a real click.
            toggle.isOn = !toggle.isOn;
        }
    }
}
