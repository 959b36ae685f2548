/// <summary>
/// Exposes the fixed names of the game scene and the main menu scene.
/// </summary>
public static class DataContainer
{
    public static string GameSceneName { get { return "GameScene"; } }
    public static string MainMenuSceneName { get { return "MenuScene"; } }
}
