/*
 * Shows hint text and a red screen flash on the game HUD, each run by one coroutine whose handle
 * is kept in a field. ShowHint replaces any pending auto-hide and can start a new one that clears
 * the text after hintDisplayTime seconds. ShowDamageEffect restarts the flash: the overlay's alpha
 * fades up, holds for two seconds, then fades back to zero, and the handle is cleared.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GameUiManager : Singleton<GameUiManager>
{
    [SerializeField] private Text hint;
    [SerializeField] private float hintDisplayTime = 4;
    [SerializeField] private Image redScreenEffect;
    
    private IEnumerator showScreenDamageEffect;
    private IEnumerator hideHint;

    private float alphaMax = 60;
    
    void Start()
    {
        ClearHint();
    }

    public void ClearHint()
    {
        hint.text = "";
    }

    public void ShowHint(string text, bool hideAfterTime)
    {
        // Stopping the earlier timer keeps an older hint's timeout from clearing this newer hint
        // early.
        if (hideHint != null)
        {
            StopCoroutine(hideHint);
        }
        
        if (hideAfterTime)
        {
            hideHint = HideHint();
            StartCoroutine(hideHint);
        }

        hint.text = text;
    }

    private IEnumerator HideHint()
    {
        yield return new WaitForSeconds(hintDisplayTime);
        ClearHint();
        hideHint = null;
    }

    public void ShowDamageEffect()
    {
        // A hit during a running flash stops it and starts one aiming for twice the alpha, 120 out
        // of 255 instead of 60.
        if (showScreenDamageEffect != null)
        {
            StopCoroutine(showScreenDamageEffect);
            showScreenDamageEffect = ShowScreenDamageEffect(2 * alphaMax);
        }
        else
        {
            showScreenDamageEffect = ShowScreenDamageEffect(alphaMax);
        }
        
        StartCoroutine(showScreenDamageEffect);
    }

    private IEnumerator ShowScreenDamageEffect(float alphaMax)
    {
        var color = redScreenEffect.color;
        redScreenEffect.color = color;
        
        // Fades in at 2 alpha units per second until alpha reaches alphaMax / 255, about 0.24 for
        // the default of 60; it starts from the overlay's current alpha, so a restarted flash goes
        // on from where the stopped one left off.
        while (redScreenEffect.color.a < alphaMax / 255)
        {
            color.a += 2 * Time.deltaTime;
            color.a = color.a > 50 ? 50 : color.a;
            redScreenEffect.color = color;
            yield return null;
        }
        
        yield return new WaitForSeconds(2f);
        
        while (redScreenEffect.color.a > 0f)
        {
            color.a -= 1 * Time.deltaTime;
            color.a = color.a < 0 ? 0 : color.a;
            redScreenEffect.color = color;
            yield return null;
        }

        showScreenDamageEffect = null;
    }
}
