/*
 * Drives the main menu. It builds a terrain preview from the shared HeightMapSettings and maps the
 * music slider to the mixer in decibels. It also writes noise parameters from the UI sliders into
 * those settings before the game scene loads. Each preview call spawns a fresh generator and
 * destroys the previous one a second later.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    public GenerationMode genMode;
    public FromHeightmapGenerator generatorPrefab;
    FromHeightmapGenerator generatorInstance;
    [SerializeField] private AudioMixer mixer;
    [SerializeField] private Slider volumeSlider;

    HeightMapSettings settings => Singleton<HeightMapSettings>.Instance;

    public void GeneratePreview()
    {
        var oldInstance = generatorInstance;
        // The instance generates its terrain while it is instantiated, so it takes the parameters from the prefab.
        generatorPrefab.SetParameters(settings, genMode);
        generatorInstance = Instantiate(generatorPrefab);

        if (oldInstance != null)
            Destroy(oldInstance.gameObject, 1f);
    }

    private void Start()
    {
        GeneratePreview();
        UpdateSliderValueOnStart();
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void UpdateSliderValueOnStart()
    {
        mixer.GetFloat("musicVol", out float value);
        // Turns the mixer's decibels into a linear slider value: 0 dB gives 1 and -20 dB gives
        // 0.1.
        value = Mathf.Pow(10f, value / 20f);
        volumeSlider.value = value;
    }

    public void ChangeVolume(float newVolume)
    {
        // Inverse of the start-up mapping, from linear value to decibels: 0.1 gives -20 dB and 1
        // gives 0 dB.
        mixer.SetFloat("musicVol", Mathf.Log10(newVolume) * 20);
    }

    public void SetPerlinAmplitude(float value)
    {
        settings.PerlinNoiseSettings.Amplitude = value;
    }

    public void SetPerlinOctaves(float value)
    {
        settings.PerlinNoiseSettings.Octaves = (int)value;
    }

    public void SetPerlinFrequency(float value)
    {
        // Slider floats are truncated to whole numbers, so 2.9 becomes 2.
        settings.PerlinNoiseSettings.Frequency = (int)value;
    }

    public void SetRigidAmplitude(float value)
    {
        settings.RidgedNoiseSettings.Amplitude = value;
    }

    public void SetRigidOctaves(float value)
    {
        settings.RidgedNoiseSettings.Octaves = (int)value;
    }

    public void SetRigidFrequency(float value)
    {
        settings.RidgedNoiseSettings.Frequency = (int)value;
    }

    public void OnStartGameButton()
    {
        SceneManager.LoadScene(DataContainer.GameSceneName);
    }
}
