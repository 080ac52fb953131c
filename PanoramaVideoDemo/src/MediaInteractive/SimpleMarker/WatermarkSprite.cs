/*
 * A sprite element drawn on the BackgroundMedia sorting layer and scaled to the size given in its
 * data model. It takes no additional data.
 */
using PanoramaVideoDemo.Model;
using UnityEngine;
using System.Collections.Generic;

namespace PanoramaVideoDemo.MediaInteractive.SimpleMarker
{
    public class WatermarkSprite : MIElementBase
    {
        private SpriteRenderer mRenderer;

        protected override void Awake()
        {
            mRenderer = GetComponent<SpriteRenderer>();
            // The sorting settings are applied before the base Awake runs.
            mRenderer.sortingLayerName = "BackgroundMedia";
            mRenderer.sortingOrder = 1;
            base.Awake();
        }

        protected override void ApplyInitialPhysicData()
        {
            base.ApplyInitialPhysicData();
            
            // After the base has applied the physical data, the scale is overwritten with the
            // model's size, for example (0.25, 0.25, 0).
            this.transform.localScale = this.initialSize;
        }
        
        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            //Do nothing.
        }

    }
    
    
}
