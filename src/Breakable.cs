/*
 * Caches the VoxelObject that RequireComponent guarantees on the same object, in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(VoxelObject))]
public class Breakable : MonoBehaviour
{
    VoxelObject voxels;

    private void Awake()
    {
        voxels = GetComponent<VoxelObject>();
    }
}
