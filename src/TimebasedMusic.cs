/*
 * Picks the music track and volume for the time of day from two curves, and restarts playback only
 * when the rounded track index changes.
 */
using UnityEngine;

public class TimebasedMusic : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip[] tracks;

    public AnimationCurve selectedTrackId;
    public AnimationCurve volume; //technically spectrum

    public void OnUpdate( float normTime )
    {
        // A curve value of 1.4 rounds to track 1, and 1.6 rounds to track 2.
        var trackId = Mathf.RoundToInt( selectedTrackId.Evaluate( normTime ) );
        
        if (audioSource.clip != tracks[trackId])
        {
            audioSource.clip = tracks[trackId];
            audioSource.Play();
        }

        audioSource.volume = volume.Evaluate( normTime );
    }
}
