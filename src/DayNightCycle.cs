/*
 * Advances a normalized day clock each frame, where 0 to 1 spans secondsInDay real seconds, and
 * drives the rest of the scene from it. Update passes the value to the per-frame event and fires
 * each timed callback whose callTime the clock crossed this frame. Past 1 it wraps to 0 and counts
 * a new day. It rewrites the clock text only when the text changes, and it asks the enemy and ore
 * spawners to act once per in-game hour.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Map 0 - 1 based time
/// </summary>
public class DayNightCycle : MonoBehaviour
{
    [SerializeField] private float secondsInDay = 180;

    public int CurrentDay { get; private set; } = 1;
    public float CurrentNormalizedTime { get; private set; }
    /// <summary>
    /// Clock time where normalized 0 is 08:00: 0.5 gives floor(12) + 8 = 20, and 0.75 gives (18 +
    /// 8) % 24 = 2.
    /// </summary>
    public int CurrentHour => (Mathf.FloorToInt(CurrentNormalizedTime * (24 * 60) / (60f)) + 8) % 24;
    [SerializeField] private FloatEvent everyFrameTrigger;
    [SerializeField] private Callback[] timeTriggers;

    [SerializeField] private Text timeDisplay;
    private string currentDisplayedText = "";
    private int lastCalculatedHour; 

    

    // Update is called once per frame
    void Update()
    {
        float prevTime = CurrentNormalizedTime;
        CurrentNormalizedTime += Time.deltaTime / secondsInDay;
        everyFrameTrigger.Invoke(CurrentNormalizedTime);

        foreach (Callback c in timeTriggers)
        {
            // The half-open window [prevTime, current) fires each callback once as the clock
            // passes it; a callTime of 0 matches on the first frame and on the frame after each
            // wrap, since prevTime is then 0.
            if (c.callTime >= prevTime && c.callTime < CurrentNormalizedTime)
            {
                c.callback.Invoke();
            }
        }

        if (CurrentNormalizedTime > 1)
        {
            CurrentNormalizedTime = 0;
            CurrentDay++;
        }

        var newText = GenerateHumanTime();

        if (currentDisplayedText != newText)
        {
            currentDisplayedText = newText;
            timeDisplay.text = currentDisplayedText;
        }
        
        // lastCalculatedHour starts at 0 while the clock starts at hour 8, so the spawners are
        // first asked on the very first frame.
        if (lastCalculatedHour != CurrentHour)
        {
            Singleton<EnemyManager>.Instance.TrySpawnEnemies(CurrentDay, CurrentHour);
            Singleton<OreSpawner>.Instance.TrySpawnOre(CurrentDay);
            lastCalculatedHour = CurrentHour;
        }
    }

    string GenerateHumanTime()
    {
        // Minutes within the current hour: 0.51 of a day is 734.4 minutes, which gives 14.
        int minutes = (int)((CurrentNormalizedTime * 24 * 60) % 60);
        int hours = CurrentHour;

        // Pads hours and minutes to two digits, so 8 hours and 5 minutes shows as 08:05.
        if(hours < 10 && minutes < 10)
            return $"0{hours}:0{minutes}";
        else if(hours < 10)
            return $"0{hours}:{minutes}";
        else if(minutes < 10)
            return $"{hours}:0{minutes}";
        else 
            return $"{hours}:{minutes}";
    }

    [System.Serializable]
    public class FloatEvent : UnityEvent<float> { }
    [System.Serializable]
    public struct Callback
    {
        [Range(0, 1)] public float callTime;
        public UnityEvent callback;
    }
}
