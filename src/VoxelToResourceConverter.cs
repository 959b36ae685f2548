/*
 * Data entry linking a block type to the tools that can mine it and the resources it yields.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class VoxelToResourceConverter
{
    public BlockType blockType;
    public List<EquipableItemType> MiningTools = new List<EquipableItemType>();

    public List<Resource> resources = new List<Resource>();
}
