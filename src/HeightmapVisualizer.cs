/*
 * Builds a preview heightmap from the assigned settings and shows it as a texture on this object's
 * RawImage; without settings it logs an error and stops.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeightmapVisualizer : MonoBehaviour
{
    public HeightMapSettings settings;

    public void GenerateTextureFromHeightmap()
    {
        if (settings == null)
        {
            Debug.LogError("Yo DUDE!, please assign HeightMapSettings. HeightMapVisualizer on the Texture object, thanks brah");
            return;
        }

        var heightMapGenerator = new HeightMapGenerator(settings);
        heightMapGenerator.GenerateHeightmap(GenerationMode.Preview);
        Texture2D tex = HeightmapHelper.GenerateTextureFromHeightmap(heightMapGenerator.HeightMap);

        GetComponent<RawImage>().texture = tex;
    }
}
