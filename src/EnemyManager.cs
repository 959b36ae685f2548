using UnityEngine;

public class EnemyManager : Singleton<EnemyManager>
{
    [SerializeField] public int[] enemyCountInDay;
    [SerializeField] private int spawnHour = 22;
    [SerializeField] private GameObject enemyPrefab;
    [SerializeField] private FromHeightmapGenerator fromHeightmapGenerator;
    public LayerMask layerMask;

    /// <summary>
    /// Days are 1-based like OreSpawner's. Enemies come once a day, at spawnHour; days past the
    /// array get none.
    /// </summary>
    public void TrySpawnEnemies(int day, int hour)
    {
        if (hour != spawnHour || enemyCountInDay.Length < day)
        {
            return;
        }

        var count = enemyCountInDay[day - 1];
        if (count > 0)
        {
            fromHeightmapGenerator.SpawnObjectAtRandomPoints(count, enemyPrefab, layerMask);
        }
    }
}
