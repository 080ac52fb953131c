using PanoramaVideoDemo.MediaInteractive.BasicElement;
using UnityEngine;

namespace PanoramaVideoDemo.AScriptDraft {
    /// <summary>
    /// Logs instance IDs to show that a component and its GameObject have different IDs; both
    /// serialized fields must be assigned or Awake throws.
    /// </summary>
    public class FeatureTester : MonoBehaviour
    {
        public GameObject test1GO;
        public InteractiveMeshButton test1Component;

        void Awake()
        {
            Debug.Log("game object id: " + test1GO.GetInstanceID());
            Debug.Log("component id: " + test1Component.GetInstanceID());
            Debug.Log("component game object id: " + test1Component.gameObject.GetInstanceID());
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
