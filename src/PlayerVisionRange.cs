/*
 * Sends the player's position and vision range to static subscribers at most once every updateTime
 * seconds.
 */
using UnityEngine;

public class PlayerVisionRange : MonoBehaviour
{
    [SerializeField] private int visionRange = 64;
    [SerializeField] private float updateTime = 1;
    /// <summary>
    /// Starting far in the past makes the first Update send at once.
    /// </summary>
    private float lastUpdateTime = int.MinValue;
    
    public static event System.Action<Vector3, int> OnVisionUpdate;

    void Update()
    {
        if (Time.time < lastUpdateTime + updateTime) return;

        lastUpdateTime = Time.time;
        OnVisionUpdate?.Invoke(transform.position, visionRange);
    }
}
