public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// While true the player neither moves, looks nor uses items.
    /// </summary>
    public bool LockPlayer { get; set; }

    /// <summary>
    /// Set by the scene once the ship can fly; Victory reads it.
    /// </summary>
    public bool ShipIsReady { get; set; }
}
