using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GalvaRio.CustomInput
{
    [RequireComponent(typeof(EventSystem))]
    public class EventSystemThresholdSetter : MonoBehaviour
    {
        [SerializeField]
        private float thresholdInch = 0.06f;
        
        void Awake()
        {
            // Values below 0.01 in revert to the 0.06 in default.
            if(thresholdInch < 0.01f)
            {
                thresholdInch = 0.06f;
            }
            // E.g. 0.06 in at 320 dpi gives 19 px after truncation.
            int pixelThreshold = (int) (thresholdInch * UnityEngine.Screen.dpi);

            GetComponent<EventSystem>().pixelDragThreshold = pixelThreshold;
        }
    }
}
