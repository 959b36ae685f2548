/*
 * Turns a mined voxel into inventory items. The first converter whose block type matches the voxel
 * is used, and the tool must be in its list. Every listed resource is added as fresh copies, then
 * a hint shows what was gained.
 */
using System.Collections.Generic;
using UnityEngine;

public class MiningVoxels : MonoBehaviour
{
    public List<VoxelToResourceConverter> voxels = new List<VoxelToResourceConverter>();

    private VoxelToResourceConverter ConvertVoxelToItem(Voxel voxel)
    {
        foreach (VoxelToResourceConverter b in voxels)
        {
            if (b.blockType == voxel.blockType)
            {
                return b;
            }
        }

        return null;
    }

    /// <summary>
    /// Collect voxel if its has converter and tool correct type
    /// </summary>
    /// <param name="voxel"></param>
    /// <param name="toolUsed"></param>
    /// <returns></returns>
    public bool CollectVoxel(Voxel voxel, EquipableItemType toolUsed)
    {
        var converter = ConvertVoxelToItem(voxel);
        if (converter != null)
        {
            // A matching block hit with the wrong tool returns false, so the tool leaves the voxel
            // in place.
            if (!converter.MiningTools.Contains(toolUsed))
            {
                return false;
            }

            string hint = "";

            foreach (var res in converter.resources)
            {
                // Builds one line per resource, so an amount of 3 gives "3x " followed by the
                // item's name.
                hint += res.amount + "x " + res.item.name + "\n";

                for (int i=0;i<res.amount;i++)
                {
                    Singleton<Inventory>.Instance.AddItem(Instantiate(res.item));
                }
            }
            // A converter with no resources still returns true but shows no hint.
            if (hint != "")
            {
                Singleton<GameUiManager>.Instance.ShowHint("Added to Inventory\n" + hint, true);
            }

            return true;
        }

        return false;
    }
}
