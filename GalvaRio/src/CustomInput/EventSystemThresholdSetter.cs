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
            // E.g. 0.06 in at 320 dpi gives 19 px after truncation. Screen.dpi can be 0 on some
            // platforms, in which case the EventSystem keeps its own threshold.
            int pixelThreshold = (int) (thresholdInch * UnityEngine.Screen.dpi);

            if (UnityEngine.Screen.dpi > 0)
                GetComponent<EventSystem>().pixelDragThreshold = pixelThreshold;
        }
    }
}
