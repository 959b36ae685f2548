using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PlayerHealthbarManager : Singleton<PlayerHealthbarManager>
{
    public Slider healthBarSlider;
    public Gradient gradient;
    public Image fill;
    public float changeTime; // The healthbar changes from the start to target color by this time (in seconds)
    
    // call this method from the enemy script: pHealthbar.UpdateHealthbar(curHealth/maxHealth)
    public void UpdateHealthbar(float relativeHealth) // input: relative percentage after changing health
    {
        // Each call starts a new fade from the slider's current value. Fades that are already
        // running are not stopped.
        StartCoroutine(HealthSliderChange(relativeHealth));
    }
    
    private void Start()
    {
        healthBarSlider.value = 1;
        fill.color = gradient.Evaluate(1f);
    }

    // increases or decreases percentage
    IEnumerator HealthSliderChange(float endFillPct)
    {
        float timeElapsed = 0f;
        float startFillPct = healthBarSlider.value;

        while (timeElapsed < changeTime)
        {
            float healthPct = Mathf.Lerp(startFillPct, endFillPct, timeElapsed / changeTime);
            healthBarSlider.value = healthPct;
            fill.color = gradient.Evaluate(healthPct);
            timeElapsed += Time.unscaledDeltaTime;
            yield return null;
        }
        healthBarSlider.value = endFillPct;
        fill.color = gradient.Evaluate(endFillPct);
    }
}
