/*
 * Consumable item that, when used, applies its stat type and amount through the inventory manager
 * and then removes itself from the inventory.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Item/StatItem", fileName = "StatItem")]
public class StatItem : Item
{
    public StatItemType itemType;
    public int amount;

    public override void Use()
    {
        base.Use();
        Singleton<InventoryManager>.Instance.OnStatItemUse(itemType, amount);
        
        Singleton<Inventory>.Instance.RemoveItem(this);

    }
}
