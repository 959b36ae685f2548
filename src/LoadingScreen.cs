/*
 * Hides the player and shows a random tip and a spinning icon while loading. OnLoadingComplete
 * then drops the player onto the ground below, waits 0.1 seconds, shows the player and hides this
 * screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class LoadingScreen : MonoBehaviour
{
    [SerializeField] public GameObject player;
    [SerializeField] public Text tipText;
    [SerializeField] public RectTransform loadingIcon;
    [SerializeField] public string[] tips;

    // Start is called before the first frame update
    private void Start()
    {
        player.SetActive(false);
        // Reseeds Unity's shared random generator from the frame count before a tip is picked.
        Random.InitState(Time.frameCount);
        tipText.text = tips[Random.Range(0, tips.Length)];
    }

    // Update is called once per frame
    private void Update()
    {
        loadingIcon.Rotate(new Vector3(0f, 0f, Time.deltaTime * 360f), Space.Self);
    }

    public void OnLoadingComplete()
    {
        StartCoroutine(FinishLoading());
    }

    private IEnumerator FinishLoading()
    {
        // Moves the player onto the first collider straight below it; if nothing is hit, the
        // position is kept.
        if (Physics.Raycast(player.transform.position, Vector3.down, out var hit))
        {
            player.transform.position = hit.point;
        }

        yield return new WaitForSeconds(0.1f);
        player.SetActive(true);
        gameObject.SetActive(false);
    }
}
