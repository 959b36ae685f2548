using UnityEngine;

public static class HeightmapHelper
{
    /// <summary>
    /// One grey pixel per cell: height 0 is black and 1 is white.
    /// </summary>
    public static Texture2D GenerateTextureFromHeightmap(float[,] heightMap)
    {
        int width = heightMap.GetLength(0);
        int height = heightMap.GetLength(1);
        var tex = new Texture2D(width, height);
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                float v = heightMap[x, y];
                tex.SetPixel(x, y, new Color(v, v, v, 1));
            }
        }
        tex.Apply();
        return tex;
    }
}
