/// <summary>
/// Preview builds the small map of the main menu, Full the map that is played on.
/// </summary>
public enum GenerationMode
{
    Preview,
    Full
}
