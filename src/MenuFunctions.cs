/*
 * Button handlers for pausing, loading scenes and quitting; a pause sets the time scale to 0 and
 * pauses all audio.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuFunctions : MonoBehaviour
{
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

    public void LoadMenu()
    {
        SceneManager.LoadScene("MenuScene");
        // Time scale and audio pause carry over into the loaded scene, so both are reset to
        // running here.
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
