using GalvaRio.Network;
using GalvaRio.ObjectPool;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    /// <summary>
    /// Pooled holder of one 3-D model: fetches the model file through the cache and places the
    /// model as a child with the given offset, rotation and scale. Turning the file into a mesh is
    /// renderer work, so the child carries an empty placeholder mesh.
    /// </summary>
    public class MeshView : MonoBehaviour, IRecyclableGameObject
    {
        private GameObject modelObject;
        private bool modelLoaded;
        /// <summary>
        /// Raised by every load and reset, so a callback of an earlier load is ignored.
        /// </summary>
        private int loadCount;

        public void ResetValue()
        {
            loadCount++;
            modelLoaded = false;
            if (modelObject != null)
            {
                Destroy(modelObject);
                modelObject = null;
            }
        }

        public void LoadModel(object keyObj, Vector3 positionOffset, Vector3 rotationEuler, float scaleFactor)
        {
            int thisLoad = ++loadCount;
            modelLoaded = false;
            CacheManager.RetrieveUnityObjAsync<byte[]>(keyObj, MIManager.instance,
                modelData =>
                {
                    if (thisLoad != loadCount)
                        return;
                    Debug.LogFormat("MeshView.LoadModel(): model file loaded. key={0} bytes={1}", keyObj, modelData == null ? 0 : modelData.Length);
                    PlaceModel(positionOffset, rotationEuler, scaleFactor);
                    modelLoaded = true;
                },
                errorMsg =>
                {
                    if (thisLoad != loadCount)
                        return;
                    Debug.LogErrorFormat("MeshView.LoadModel(): model file not loaded. key={0} error={1}", keyObj, errorMsg);
                    modelLoaded = true;
                });
        }

        /// <summary>
        /// True once the last load has finished, whether it succeeded or failed.
        /// </summary>
        public bool IsModelLoaded()
        {
            return modelLoaded;
        }

        private void PlaceModel(Vector3 positionOffset, Vector3 rotationEuler, float scaleFactor)
        {
            modelObject = new GameObject("Model", typeof(MeshFilter), typeof(MeshRenderer));
            modelObject.GetComponent<MeshFilter>().mesh = new Mesh();
            modelObject.transform.SetParent(transform, false);
            modelObject.transform.localPosition = positionOffset;
            modelObject.transform.localRotation = Quaternion.Euler(rotationEuler);
            modelObject.transform.localScale = Vector3.one * scaleFactor;
        }
    }
}
