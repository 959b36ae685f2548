/*
 * Spawns the configured counts of corrupt and iron ore for a given day at random terrain points,
 * through the heightmap generator.
 */
using UnityEngine;

public class OreSpawner : Singleton<OreSpawner>
{
    [SerializeField] public int[] corruptOreCountInDay;
    [SerializeField] private GameObject corruptOrePrefab;
    [SerializeField] public int[] ironOreCountInDay;
    [SerializeField] private GameObject ironOrePrefab;
    [SerializeField] private FromHeightmapGenerator fromHeightmapGenerator;
    public LayerMask layerMask;

    public void TrySpawnOre(int day)
    {
        var index = day - 1;
        // Day 1 uses index 0. Once either array has fewer entries than the day number, no ore
        // spawns at all, so with three entries each, day 4 onward spawns none.
        if (corruptOreCountInDay.Length < day || ironOreCountInDay.Length < day)
        {
            return;
        }

        var countOfSpawnedOres = corruptOreCountInDay[index];
        // A count of zero or less skips that ore type.
        if (countOfSpawnedOres > 0)
        {
            fromHeightmapGenerator.SpawnObjectAtRandomPoints(countOfSpawnedOres, corruptOrePrefab, layerMask);
        }

        countOfSpawnedOres = ironOreCountInDay[index];
        if (countOfSpawnedOres > 0)
        {
            fromHeightmapGenerator.SpawnObjectAtRandomPoints(countOfSpawnedOres, ironOrePrefab, layerMask);
        }
    }
}
