/*
 * Fills a UI Text with a translated string in Start, using the Text component that
 * RequireComponent guarantees and Awake caches. The key is looked up in the base table when
 * assetName is empty and in the extra group named by assetName otherwise. The result can then be
 * wrapped by a format string.
 */
using UnityEngine;
using UnityEngine.UI;
namespace GalvaRio.Localization
{
    [RequireComponent(typeof(Text))]
    public class LocalizableText : MonoBehaviour
    {
        [SerializeField]
        protected string translateKey;
        [SerializeField]
        protected string format = "";
        [SerializeField]
        protected string assetName = "";

        protected Text textComponent;

        private void Awake()
        {
            textComponent = GetComponent<Text>();
        }

        private void Start()
        {
            // Start follows Awake on the same object, so textComponent is already cached here.
            textComponent.text = GetTranslateText();
        }

        protected virtual string GetTranslateText()
        {
            string resultTranslatedText;
            if (string.IsNullOrEmpty(assetName))
            {
                resultTranslatedText = LocalizeReader.GetString(translateKey);
            }
            else
            {
                resultTranslatedText = LocalizeReader.GetStringExtra(assetName, translateKey);
            }

            if (false == string.IsNullOrEmpty(format))
            {
                // The translation fills {0}; for example, format "Lv. {0}" with "Sword" gives "Lv.
                // Sword".
                resultTranslatedText = string.Format(format, resultTranslatedText);
            }
            return resultTranslatedText;
        }
    }
}
