/*
 * Base for components that fill a VoxelObject with voxels through Generate.
 */
using UnityEngine;

public abstract class Generator : MonoBehaviour
{
    public abstract void Generate(VoxelObject voxels);
}
