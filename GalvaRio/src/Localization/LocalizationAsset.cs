/*
 * Holds one language's texts as a base JSON table plus extra JSON tables, where extraTextHeader[i]
 * names the group read from extraText[i].
 */
using UnityEngine;
namespace GalvaRio.Localization
{
    [CreateAssetMenu(fileName = "lan-con", menuName = "Localization/LocalizationAsset", order = 36)]
    [System.Serializable]
    public class LocalizationAsset : ScriptableObject
    {
        public TextAsset baseText;
        [Header("Extra texts")]
        public TextAsset[] extraText;
        public string[] extraTextHeader;
    }
}
