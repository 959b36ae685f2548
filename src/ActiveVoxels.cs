using UnityEngine;
using Voxels;

/// <summary>
/// Logic of voxels with energy: each tick every active voxel spends one unit of energy, and one
/// that reaches zero leaves the active set.
/// </summary>
public class ActiveVoxels : MonoBehaviour
{
    /// <summary>
    /// Runs on a worker thread, so it touches only the container. The writes are queued and show
    /// after the next ApplyChanges.
    /// </summary>
    public void OnTick(VoxelContainer voxels)
    {
        foreach (var (pos, voxel) in voxels.IterateActiveVoxels())
        {
            var spent = voxel;
            spent.energy--;
            voxels.Set(pos, spent);
        }
    }
}
