/*
 * Builds interaction data models for watermark markers. Geographic angles and a distance are
 * turned into a local position, with identity rotation, for elements of a text or sprite type.
 */
using UnityEngine;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Utility;

namespace PanoramaVideoDemo.MediaInteractive.SimpleMarker
{
    public static class SimpleMarkerUtility
    {

        /// <summary>
        /// All three size components are set to the font size; WatermarkText reads size.x as its
        /// font size. The text is fixed under the "showText" key.
        /// </summary>
        public static MediaInteractionDataModel CreateWatermarkTextDataModel(Vector2 pos, float distance, int textFontSize)
        {
            return new MediaInteractionDataModel(SimpleMarkerType.watermarkText.ToString())
            {
                miPhysicData = new MediaInteractionDataModel.PhysicData()
                {
                    position = AppUtility.GeoCoordToLocalPosCoord(pos.x, pos.y, distance),
                    rotation = Quaternion.identity,
                    size = new Vector3(textFontSize, textFontSize, textFontSize)
                },
                miAdditionalData =
                {
                    {"showText", "VR STUDIO"}
                }
            };
        }

        /// <summary>
        /// The mesh size is passed through unchanged and no additional data is added, which matches
        /// WatermarkSprite ignoring it.
        /// </summary>
        public static MediaInteractionDataModel CreateWatermarkMeshDataModel(Vector2 pos, float distance, Vector3 meshSize)
        {
            return new MediaInteractionDataModel(SimpleMarkerType.watermarkSprite.ToString())
            {
                miPhysicData = new MediaInteractionDataModel.PhysicData()
                {
                    position = AppUtility.GeoCoordToLocalPosCoord(pos.x, pos.y, distance),
                    rotation = Quaternion.identity,
                    size = meshSize
                }
            };
        }
        
        
    }
}
