/*
 * Inspector-filled list of controller prefabs that can be searched by name prefix.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRInput.WaveVRInput
{
    [CreateAssetMenu(fileName = "EmbedControllerAsset", menuName = "Player360/Extra/WaveVRControllerAsset", order = 0)]
    public class WaveVREmbedControllerAsset : ScriptableObject
    {
        [SerializeField] private List<GameObject> predefinedControllerGO;

        public GameObject GetPrefab(string searchGoName)
        {
            // Returns the first listed object whose name starts with the search text, so list
            // order decides between several prefix matches; returns null when none match.
            foreach (var cMainGo in predefinedControllerGO)
            {
                if (cMainGo.name.StartsWith(searchGoName))
                {
                    return cMainGo;
                }
            }
            return null;
        }
    }
}
