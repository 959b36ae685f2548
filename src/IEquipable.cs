using UnityEngine.UIElements;

/// <summary>
/// A hand-held object that EquipManager finds under a hand by its ItemType.
/// </summary>
public interface IEquipable
{
    EquipableItemType ItemType { get; }

    void EquipItem();

    /// <summary>
    /// Returns false when the item refuses, e.g. during its attack swing.
    /// </summary>
    bool UnEquipItem();

    void OnItemUse(MouseButton pressedButton);
}
