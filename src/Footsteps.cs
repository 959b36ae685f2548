/*
 * Plays a looping footstep sound whose pitch follows walking speed and whose volume fades in or
 * out along curves when walking starts or stops. Fades cancel each other, so only the latest one
 * drives the volume.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class Footsteps : MonoBehaviour
{
    public float maxSpeed = 11.5f;
    public AnimationCurve startWalkVolumeCurve;
    public AnimationCurve stopWalkVolumeCurve;

    private AudioSource audioSource;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void OnChangeWalkSpeed(float speed)
    {
        // Pitch is speed as a fraction of maxSpeed, kept between .25 and 1: 7.5 / 11.5 gives about
        // 0.65, while 0 or a negative (backward) speed gives .25.
        audioSource.pitch = Mathf.Clamp(speed / maxSpeed, .25f, 1);
    }

    public void OnStartWalking()
    {
        if(!audioSource.isPlaying)
        {
            audioSource.Play();
        }
        // Restarts the clip from the beginning when it is at least 30% through and still quiet
        // from a fade-out.
        if(audioSource.time/audioSource.clip.length >= .3f && audioSource.volume < .5f)
        {
            audioSource.Play();
        }

        StopAllCoroutines();
        StartCoroutine(AnimateSoundVolume(startWalkVolumeCurve));
    }

    public void OnStopWalking()
    {
        StopAllCoroutines();
        StartCoroutine(AnimateSoundVolume(stopWalkVolumeCurve, true));
    }

    IEnumerator AnimateSoundVolume(AnimationCurve curve, bool min = false)
    {
        float startTime = Time.time;
        // Runs for one second, reading the curve at the elapsed seconds (0 to 1). With min the
        // volume can only fall, otherwise it can only rise.
        while(Time.time - startTime < 1)
        {
            if(min) audioSource.volume = Mathf.Min(audioSource.volume, curve.Evaluate(Time.time - startTime));
            else audioSource.volume = Mathf.Max(audioSource.volume, curve.Evaluate(Time.time - startTime));
            
            yield return null;
        }
    }
}
