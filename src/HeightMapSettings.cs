using System;
using UnityEngine;

[Serializable]
public class NoiseSettings
{
    public float Amplitude = 1f;
    public int Octaves = 4;
    // Features across the whole map, so preview and full maps share one shape.
    public float Frequency = 3f;
}

/// <summary>
/// Noise and tree settings read by HeightMapGenerator; the menu sliders change them.
/// </summary>
public class HeightMapSettings : Singleton<HeightMapSettings>
{
    public NoiseSettings PerlinNoiseSettings = new NoiseSettings();
    public NoiseSettings RidgedNoiseSettings = new NoiseSettings { Amplitude = 0.5f, Octaves = 3, Frequency = 2f };

    [Header("Trees")]
    public GameObject treePrefab;
    public int treeCount = 40;
}
