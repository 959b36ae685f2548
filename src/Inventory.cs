using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's items, one entry per stack, shown in order in the slots.
/// </summary>
public class Inventory : Singleton<Inventory>
{
    // Serialized so a scene can start the player with items.
    [SerializeField] private List<Item> items = new List<Item>();
    [SerializeField] private InventorySlot[] slots;

    void Start()
    {
        UpdateSlots();
    }

    /// <summary>
    /// Adds one unit: onto the stack of the same item, or as a new stack.
    /// </summary>
    public void AddItem(Item item)
    {
        Item stack = FindStack(item);
        if (stack != null)
        {
            stack.ItemCount++;
        }
        else
        {
            item.ItemCount = 1;
            items.Add(item);
        }
        UpdateSlots();
    }

    /// <summary>
    /// Takes one unit away; the stack goes when it is empty.
    /// </summary>
    public void RemoveItem(Item item)
    {
        Item stack = FindStack(item);
        if (stack == null)
        {
            return;
        }

        stack.ItemCount--;
        if (stack.ItemCount <= 0)
        {
            items.Remove(stack);
        }
        UpdateSlots();
    }

    public void RemoveStack(Item item)
    {
        items.Remove(FindStack(item));
        UpdateSlots();
    }

    /// <summary>
    /// Items are instantiated copies named "X(Clone)", so the same item is found by its name
    /// without that suffix.
    /// </summary>
    private Item FindStack(Item item)
    {
        return items.Find(i => BaseName(i) == BaseName(item));
    }

    private static string BaseName(Item item)
    {
        return item.name.Replace("(Clone)", "");
    }

    private void UpdateSlots()
    {
        for (int i = 0; i < slots.Length; i++)
        {
            if (i < items.Count)
            {
                slots[i].AddItem(items[i]);
            }
            else
            {
                slots[i].ClearSlot();
            }
        }
    }
}
