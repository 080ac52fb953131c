/*
 * Static helpers shared by hotspot elements. They take close buttons and audio points from the
 * object pool and reset them, load audio as a coroutine, return objects to the pool, and scale
 * size values by app-wide constants.
 */
using UnityEngine;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Model;
using GalvaRio;
using GalvaRio.ObjectPool;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public static class HotspotHelper
    {
        public static InteractiveMeshButton Load_Step_Immediate_CloseButton(InteractiveMeshButton closeButtonPrefab, Transform contentParent, Vector3 closeButtonPos, Vector3 closeButtonSize)
        {
            // The pooled button may keep values from its last use. ResetValue runs before the
            // texture, position, size and background are applied, so those are not wiped.
            var closeButton = ObjectPoolSystem.RetrieveFromPooling<InteractiveMeshButton>(closeButtonPrefab.gameObject, contentParent, Vector3.zero, true);
            closeButton.ResetValue();
            closeButton.SetTexture(DefaultMediaAssetContainer.textureClose);
            closeButton.transform.localPosition = closeButtonPos;
            closeButton.SetSize((Vector2)closeButtonSize);
            closeButton.SetBackgroundColor(DefaultMediaAssetContainer.colorDarkShade);
            return closeButton;
        }

        public static AudioPointController Load_Step_Immediate_AudioPoint(AudioPointController audioPointPrefab, Transform parentContainer, bool strengthCheck = false)
        {
            var audioPoint = ObjectPoolSystem.RetrieveFromPooling<AudioPointController>(audioPointPrefab.gameObject, parentContainer, Vector3.zero, true);
            audioPoint.ResetValue();
            // Placed at the parent's origin so the sound comes from the hotspot itself.
            audioPoint.transform.localPosition = Vector3.zero;
            audioPoint.SetCheckStrength(strengthCheck);
            return audioPoint;
        }

        /// <summary>
        /// Starts the audio load, then polls until it finishes. Each loop waits two frames, so the
        /// check runs every other frame. The loop also stops if the audio point is destroyed, and
        /// returns at once when it is null.
        /// </summary>
        public static System.Collections.Generic.IEnumerator<float> Load_Step_Async_ContentAudio(AudioPointController audioPoint, AudioContentModel audioContent)
        {
            if (audioPoint == null) yield break;
            audioPoint.LoadAudio(audioContent);
            while (audioPoint != null && !audioPoint.IsAudioLoadFinished())
            {
                yield return MEC.Timing.WaitForOneFrame;
                yield return MEC.Timing.WaitForOneFrame;
            }
        }

        public static void Unload_Universal(IRecyclableGameObject targetRecycle, GameObject prefabGO, GameObject targetGO)
        {
            // A null target does nothing and nothing goes back to the pool. Otherwise the object
            // is reset before pooling so its next user starts clean.
            if (targetRecycle != null)
            {
                targetRecycle.ResetValue();
                ObjectPoolSystem.AddToPooling(prefabGO, targetGO);
            }
        }

        #region Utility
        /// <summary>
        /// For example, a size of 10 becomes 10 times UI_SIZE_MULTIPLY; the int overload keeps
        /// integer arithmetic.
        /// </summary>
        public static int CalculateUISize(int sizeValue)
        {
            return sizeValue * AppConstant.UI_SIZE_MULTIPLY;
        }

        public static Vector2 CalculateUISize(Vector2 sizeValue)
        {
            return sizeValue * AppConstant.UI_SIZE_MULTIPLY;
        }

        public static float CalculateMeshSize(float sizeValue)
        {
            return sizeValue * AppConstant.MESH_SIZE_MULTIPLY;
        }

        public static Vector2 CalculateMeshSize(Vector2 sizeValue)
        {
            return sizeValue * AppConstant.MESH_SIZE_MULTIPLY;
        }
        #endregion
    }
}
