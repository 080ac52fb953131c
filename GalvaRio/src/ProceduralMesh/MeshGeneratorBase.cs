using GalvaRio.ObjectPool;
using UnityEngine;
using UnityEngine.UI;

namespace GalvaRio.ProceduralMesh
{
    /// <summary>
    /// Subclasses build into generatedMesh and reuse it across updates, clearing it rather than
    /// allocating each time.
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    public abstract class MeshGeneratorBase : MonoBehaviour
    {
        [Header("MeshGeneratorBase")]
        public bool autoUpdate;

        protected MeshFilter targetMeshFilter;
        protected Mesh generatedMesh; // 실제 mesh 저장됨, 파괴방지

        protected abstract Mesh GenerateMesh(); // 실 Mesh 생성 부 구현부



        protected void Awake()
        {
            targetMeshFilter = GetComponent<MeshFilter>();
        }

        /// <summary>
        /// Start builds the first mesh; Update rebuilds every frame only while autoUpdate is set.
        /// </summary>
        protected void Start()
        {
            UpdateMesh();
        }

        protected void Update()
        {
            if (autoUpdate)
            {
                UpdateMesh();
            }
        }

        [ContextMenu("Update Mesh Now")]
        public virtual void UpdateMesh()
        {
            // inspector 에서 접근할 경우 Awake가 실행되지 않았으니 한 번 더 체크.
            if (targetMeshFilter == null)
            {
                targetMeshFilter = GetComponent<MeshFilter>();
            }

            // Reassigned on every update because the filter can lose the mesh when it goes back to
            // the pool.
            generatedMesh = GenerateMesh();

            // 이 mesh 는 object pool 에 들어갈 때 null 로 설정되기 때문에 다신 생성 후 재설정해줘야될 수 있음.
            targetMeshFilter.mesh = generatedMesh;
        }

        private void OnDestroy()
        {
            if (generatedMesh != null)
            {
                // generatedMesh 를 재설정해줘서 강제로 풀어주지 않으면
                // Destroy 시점과 MeshFilter 가 Destroy 되는 작업 간에 경쟁조건이 발생.
                if (targetMeshFilter != null)
                {
                    // Detach before pooling so the filter no longer points at a mesh being
                    // released.
                    targetMeshFilter.mesh = null;
                }

                // The mesh is handed to the pool, not destroyed, so another generator can reuse it.
                RecycleEmptyMesh(generatedMesh);
                generatedMesh = null;
            }
        }

        #region Util Methods
        protected static void RecycleEmptyMesh(Mesh targetMesh)
        {
            if (targetMesh == null)
                return;

            // 외부에서 빈 메시를 요구할 수 있으니 Clear 를 호출시켜야 데이터에 자신이 없어진다.
            targetMesh.Clear();

            ObjectPoolSystem.AddToPooling(typeof(Mesh), targetMesh);
        }

        protected static Mesh CreateNewMesh()
        {
            // Pool first; a fresh mesh is made only when the pool has none.
            Mesh result = ObjectPoolSystem.RetrieveFromPooling<Mesh>();

            if (result == null)
            {
                result = new Mesh();
            }

            return result;
        }

        protected static void RecycleVertexHelper(VertexHelper helper)
        {
            // Cleared before pooling so the next user starts with no leftover vertices or indices.
            helper.Clear();

            ObjectPoolSystem.AddToPooling(typeof(VertexHelper), helper);
        }

        protected static VertexHelper CreateNewVertexHelper()
        {
            VertexHelper result = ObjectPoolSystem.RetrieveFromPooling<VertexHelper>();

            if (result == null)
            {
                result = new VertexHelper();
            }

            return result;
        }
        #endregion

    }
}
