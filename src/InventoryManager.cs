using UnityEngine;

/// <summary>
/// Carries out what inventory items do when used.
/// </summary>
public class InventoryManager : Singleton<InventoryManager>
{
    [SerializeField] private PlayerCombatBase player;

    public void OnEquipItemUse(EquipableItem item)
    {
        Singleton<EquipManager>.Instance.EquipItem(item, EquipSlot.RightHand);
    }

    public void OnStatItemUse(StatItemType itemType, int amount)
    {
        switch (itemType)
        {
            case StatItemType.Health:
                // Heals up to the maximum, and the health bar follows.
                player.CurrentHealth = Mathf.Min(player.CurrentHealth + amount, player.maxHealth);
                Singleton<PlayerHealthbarManager>.Instance.UpdateHealthbar(player.CurrentHealth / player.maxHealth);
                break;
        }
    }
}
