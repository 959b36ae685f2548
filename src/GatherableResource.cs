/*
 * Lets an object hand out a list of item stacks one at a time, and only to an allowed tool. It
 * shows a hint for each stack given and removes the object once nothing is left.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Resource
{
    public Item item;
    public int amount = 1;
}

public class GatherableResource : MonoBehaviour
{
    [SerializeField] private List<EquipableItemType> gatherTools = new List<EquipableItemType>();

    public List<Resource> resourcesToBeGathered = new List<Resource>();
    private void DestroyResourceIfEmpty()
    {
        if(resourcesToBeGathered.Count <= 0)
            Destroy(gameObject);
    }

    public Resource GatherResource(EquipableItemType tool)
    {
        // Returns null for a tool not in gatherTools or when the list is empty.
        if(gatherTools.Contains(tool) == false)
        {
            return null;
        }
        if (resourcesToBeGathered.Count > 0)
        {
            // Stacks are handed out in list order, the first remaining entry each time.
            Resource ret = resourcesToBeGathered[0];
            resourcesToBeGathered.Remove(ret);
            string s = ret.amount + "x " + ret.item.name + "\n";
            Singleton<GameUiManager>.Instance.ShowHint("Added to Inventory\n"+ s, true);
            DestroyResourceIfEmpty();
            return ret;
        }
        
        return null;
    }
}
