/*
 * Sets the pose and colour of the sun and moon lights, the ambient light and the skybox from a
 * normalized time of day given to OnUpdate. Awake copies the sky material, and OnDestroy copies
 * those properties back, so changes made during play are undone when this object goes away.
 */
using UnityEngine;

public class SunMoonSky : MonoBehaviour
{
    [SerializeField] private Light sun;
    [SerializeField] private Light moon;
    [SerializeField] private Material sky;

    [Space]
    [SerializeField] private AnimationCurve sunAnim;
    [SerializeField] private AnimationCurve moonAnim;
    [SerializeField] private AnimationCurve atmosphereThickness;
    [SerializeField] private AnimationCurve exposure;

    [Space]
    [SerializeField] private Gradient sunColor;
    [SerializeField] private Gradient moonColor;
    [SerializeField] private AnimationCurve ambientIntensity;

    private Material startMat;
    private void Awake()
    {
        startMat = new Material( sky );
    }

    public void OnUpdate( float normTime )
    {
        // The curves return fractions of a turn: 0.25 gives the sun 90 degrees of pitch, while the
        // moon turns about the vertical axis at a fixed 45-degree pitch.
        sun.transform.rotation = Quaternion.Euler( sunAnim.Evaluate( normTime ) * 360, 30, 0 );
        moon.transform.rotation = Quaternion.Euler( 45, moonAnim.Evaluate( normTime ) * 360, 0 );

        Color color; 
        color = sunColor.Evaluate( normTime );
        sun.color = color;
        // The gradient's alpha also serves as light intensity, so one gradient sets both colour
        // and brightness.
        sun.intensity = color.a;

        color = moonColor.Evaluate( normTime );
        moon.color = color;
        moon.intensity = color.a;

        RenderSettings.ambientIntensity = ambientIntensity.Evaluate( normTime );

        sky.SetFloat( "_AtmosphereThickness", atmosphereThickness.Evaluate( normTime ) );
        sky.SetFloat( "_Exposure", exposure.Evaluate( normTime ) );
    }

    private void OnDestroy()
    {
        sky.CopyPropertiesFromMaterial( startMat );
    }
}
