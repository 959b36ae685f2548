/*
 * Polls the VoxelObject on the same GameObject every frame; once it reports no meshing in
 * progress, invokes onLoaded and removes this component so it fires only once.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Voxels
{
    /// <summary>
    /// Used for preloading that triggers an event when complete.
    /// </summary>
    [RequireComponent(typeof(VoxelObject))]
    public class ObjectLoadedTrigger : MonoBehaviour
    {
        public UnityEvent onLoaded;
        VoxelObject voxels;

        private void Awake()
        {
            voxels = GetComponent<VoxelObject>();
        }

        void Update()
        {
            if (!voxels.IsMeshingInProgress())
            {
                onLoaded.Invoke();
                Destroy(this);
            }
        }
    }
}
