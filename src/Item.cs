using UnityEngine;

/// <summary>
/// Base of every item. Instances in the inventory are stacks; ItemCount is the stack size its slot shows.
/// </summary>
[System.Serializable]
[CreateAssetMenu(menuName = "Item/Item", fileName = "Item")]
public class Item : ScriptableObject
{
    public Sprite icon;

    [SerializeField] private int itemCount = 1;
    public int ItemCount
    {
        get => itemCount;
        set => itemCount = value;
    }

    /// <summary>
    /// Called when the item's inventory slot is clicked. A plain item (a resource) does nothing.
    /// </summary>
    public virtual void Use()
    {
    }
}
