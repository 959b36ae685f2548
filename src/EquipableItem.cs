/*
 * Item asset that carries a selectable tool or equipment type, and passes itself to the inventory
 * manager when used so it can be equipped.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName="Item/Eqipable Item", fileName="Eqipable Item")]
public class EquipableItem : Item
{
    [SerializeField] private EquipableItemType itemType = EquipableItemType.WoodenAxe;
    public EquipableItemType ItemType
    {
        get => itemType;
        set => itemType = value;
    }

    public override void Use()
    {
        Singleton<InventoryManager>.Instance.OnEquipItemUse(this);
    }
}
