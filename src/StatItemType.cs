/// <summary>
/// The player stat a StatItem changes.
/// </summary>
public enum StatItemType
{
    Health
}
