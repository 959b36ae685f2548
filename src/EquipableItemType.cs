/// <summary>
/// Tells hand-held items apart; converters and resources list the tools that may mine or gather them.
/// </summary>
public enum EquipableItemType
{
    WoodenAxe,
    WoodenPickaxe,
    Sword
}
