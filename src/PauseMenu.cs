/*
 * Toggles a pause state with Escape. Pausing swaps the pause menu in for the game UI, frees the
 * cursor, locks the player through GameManager and freezes time and audio; Resume undoes each of
 * these. The class also has the same music-volume decibel mapping and the same scene and quit
 * actions as the main menu.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour
{
    [SerializeField] private GameObject pauseMenuUI;
    [SerializeField] private GameObject gameUI;
    [SerializeField] private Slider volumeSlider;
    [SerializeField] private AudioMixer mixer;
    public bool GameIsPaused { get; private set; }
    
    void Start()
    {
        UpdateSliderValueOnStart();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // GameIsPaused picks the direction, so each press of Escape switches between the two
            // states.
            if (GameIsPaused) Resume(); else Pause();
        }
    }

    public void Pause()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        Singleton<GameManager>.Instance.LockPlayer = true;
        pauseMenuUI.SetActive(true);
        gameUI.SetActive(false);
        GameIsPaused = true;
        // A time scale of 0 halts updates driven by Time.deltaTime, such as the day clock, while
        // Update still runs, so Escape can still resume.
        SetGameTime(GameIsPaused);
    }

    public void Resume()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        Singleton<GameManager>.Instance.LockPlayer = false;
        pauseMenuUI.SetActive(false);
        gameUI.SetActive(true);
        GameIsPaused = false;
        SetGameTime(GameIsPaused);
    }

    public static void SetGameTime(bool pause)
    {
        if (pause)
        {
            Time.timeScale = 0f;
            AudioListener.pause = true;
        }
        else
        {
            Time.timeScale = 1f;
            AudioListener.pause = false;
        }
    }
    
    public void UpdateSliderValueOnStart()
    {
        mixer.GetFloat("musicVol", out float value);
        // Mixer decibels to a linear slider value; for example -6 dB gives about 0.5.
        value = Mathf.Pow(10f, value / 20f);
        volumeSlider.value = value;
    }
    
    public void ChangeVolume(float newVolume)
    {
        mixer.SetFloat("musicVol", Mathf.Log10(newVolume) * 20);
    }
    
    public void LoadMenu()
    {
        SceneManager.LoadScene("MenuScene");
        // Resets time and audio after starting the load, because the paused values would otherwise
        // carry into the next scene.
        SetGameTime(false);
    }

    public void Restart()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        SetGameTime(false);
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
