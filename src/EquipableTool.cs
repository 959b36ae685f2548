/*
 * A tool that, at the peak of its swing, casts a ray from the screen centre and collects from what
 * it hits. For a hit within reach, the hit object's ancestors are searched for a
 * GatherableResource, which is gathered into the inventory. Failing that, the hit voxel is mined
 * through the MiningVoxels script on the tool's root and set to air. Each use raises exactly one
 * of the mine, gather or miss events.
 */
using UnityEngine;
using UnityEngine.Events;

public class EquipableTool : Equipable
{
    private MiningVoxels miningVoxelsScript;

    public UnityEvent onUseMine;
    public UnityEvent onUseGather;
    public UnityEvent onUseMiss;

    protected override void Start()
    {
        base.Start();

        if (transform.root != null)
        {
            // Without this script on the root, voxel mining logs an error and the use counts as a
            // miss.
            miningVoxelsScript = transform.root.GetComponent<MiningVoxels>();
        }
    }

    /// <summary>
    /// Get resource and add it to inventory
    /// </summary>
    private bool GatherResourcesFromModel(GatherableResource resourceScript)
    {
        // Passes the tool's item type so the resource decides whether this tool can gather it;
        // null means nothing was gathered.
        Resource resource = resourceScript.GatherResource(ItemType);

        if (resource == null)
        {
            return false;
        }

        for (int i = 0; i < resource.amount; i++)
        {
            // A fresh copy of the item is added per unit, so an amount of 3 adds three instances.
            Singleton<Inventory>.Instance.AddItem(Instantiate(resource.item));
        }

        return true;
    }

    /// <summary>
    /// Mine random amount of one specific resource per voxel
    /// </summary>
    private bool MineResourcesFromVoxels(RaycastHit hit)
    {
        // Moves 0.05 units into the surface, so the point falls inside the hit voxel rather than
        // on its face.
        var point = hit.point - hit.normal * 0.05f;
        VoxelObject voxelObject;
        // The voxel object is looked up only on the hit collider's parent.
        voxelObject = hit.transform.parent?.GetComponent<VoxelObject>();
        if (voxelObject == null)
        {
            return false;
        }

        if (miningVoxelsScript == null)
        {
            Debug.LogError("Mining voxel script missing in root of used tool");
            return false;
        }

        // From voxel take item and add it to player inventory
        bool miningSuccessful = miningVoxelsScript.CollectVoxel(
            voxelObject.Get(point), ItemType);
        if (true == miningSuccessful)
        {
            // The voxel is cleared only after its items were collected.
            voxelObject.Set(point, BlockType.Air);
        }
        return miningSuccessful;
    }

    private void GatherResource()
    {
        // Half the screen size gives the centre of the screen.
        Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width, Screen.height, 0) / 2f);

        if (Physics.Raycast(ray, out RaycastHit hit))
        {
            if (hit.distance > maximumReachDistance)
            {
                onUseMiss.Invoke();
                return;
            }
            
            // The search starts at the parent, so a GatherableResource on the hit object itself is
            // not found.
            Transform hitObject = hit.transform.parent;

            GatherableResource resourceScript = null;
            while (hitObject != null)
            {
                resourceScript = hitObject.GetComponent<GatherableResource>();
                if (resourceScript != null)
                {
                    break;
                }

                hitObject = hitObject.transform.parent;
            }

            // A found resource ends the use here, so voxels are never mined through a gatherable
            // object, even when gathering fails.
            if (resourceScript != null)
            {
                if (GatherResourcesFromModel(resourceScript))
                {
                    onUseGather.Invoke();
                    return;
                }
                else
                {
                    onUseMiss.Invoke();
                    return;
                }
            }

            if (MineResourcesFromVoxels(hit))
            {
                onUseMine.Invoke();
                return;
            }

            onUseMiss.Invoke();
        }
        else
        {
            onUseMiss.Invoke();
        }
    }

    public override void ItemUseBehaviour()
    {
        GatherResource();
    }
}
