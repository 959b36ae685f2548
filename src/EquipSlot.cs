/// <summary>
/// EquipManager indexes its equipment by these values, so they run from 0.
/// </summary>
public enum EquipSlot
{
    LeftHand,
    RightHand
}
