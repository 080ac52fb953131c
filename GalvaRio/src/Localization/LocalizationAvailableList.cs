/*
 * Lists the language codes on offer as a ScriptableObject created from the Localization menu; the
 * tooltip marks the first entry as the default.
 */
using UnityEngine;
using System.Collections.Generic;
namespace GalvaRio.Localization
{
    [CreateAssetMenu(fileName = "LocalizationList", menuName = "Localization/LocalizationList", order = 36)]
    [System.Serializable]
    public class LocalizationAvailableList : ScriptableObject
    {
        [Tooltip("First is the default.")]
        public List<string> availableLanCodeList;
    }
}
