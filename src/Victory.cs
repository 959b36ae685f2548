/*
 * Ends the game when the player enters this trigger once the ship is ready. The ship camera
 * replaces the player, the effects start, the colliders are disabled and the Rigidbody is pushed
 * every physics step for flyTime seconds. After that, the victory screen shows, the cursor is
 * freed and time stops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody))]
public class Victory : MonoBehaviour
{
    public Camera spaceshipCam;
    public Vector3 flightForce;
    public float flyTime;
    public GameObject victoryUI;
    
    public AudioSource flySound;
    public ParticleSystem flyParticles;

    private void Awake()
    {
        // The camera and the UI stay hidden until EndGame.
        spaceshipCam.gameObject.SetActive(false);
        victoryUI.SetActive(false);
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player") && Singleton<GameManager>.Instance.ShipIsReady)
        {
            StartCoroutine(EndGame(other.gameObject));
        }
    }

    private IEnumerator EndGame(GameObject player)
    {
        spaceshipCam.gameObject.SetActive(true);
        player.SetActive(false);

        flySound?.Play();
        flyParticles?.Play();

        // Disabling every collider, the trigger included, lets the ship rise without hitting
        // anything.
        var colls = GetComponentsInChildren<Collider>();
        foreach (var c in colls)
        {
            c.enabled = false;
        }

        var rigid = GetComponent<Rigidbody>();
        rigid.isKinematic = false;
        float startTime = Time.time;

        // Fly up
        while (Time.time < startTime + flyTime)
        {
            yield return new WaitForFixedUpdate();
            // VelocityChange adds flightForce to the velocity each physics step regardless of
            // mass, so a y of 1 adds 1 unit per second of upward speed on every step.
            rigid.AddForce(flightForce, ForceMode.VelocityChange);
        }

        victoryUI.SetActive(true);

        // Gameover
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        // A timeScale of 0 freezes time-based updates, and nothing here sets it back.
        Time.timeScale = 0f;
    }
}
