/*
 * A text-mesh element on the BackgroundMedia sorting layer. Its font size comes from the data
 * model's size and its text from additional data.
 */
using System.Collections.Generic;
using UnityEngine;
using PanoramaVideoDemo.Utility;

namespace PanoramaVideoDemo.MediaInteractive.SimpleMarker
{
    public class WatermarkText : MIElementBase
    {
        [SerializeField]
        private TextMesh text;

        private MeshRenderer mRenderer;
        
        protected override void Awake()
        {
            mRenderer = GetComponent<MeshRenderer>();
            mRenderer.sortingLayerName = "BackgroundMedia";
            base.Awake();
        }

        protected override void ApplyInitialPhysicData()
        {
            base.ApplyInitialPhysicData();
            // The cast truncates, so a size x of 12.9 gives a font size of 12.
            text.fontSize = (int)initialSize.x;
        }

        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            // The dictionary indexer requires a "showText" entry, and the value is converted to a
            // string through JObjectToObject.
            var showText = additionalData["showText"];
            
            text.text = showText.JObjectToObject<string>();
        }
        
    }
}
