using UnityEngine;

/// <summary>
/// Sits on the game UI and shows an arrow from the screen centre toward an attacker for a short time.
/// </summary>
public class DamageIndicator : Singleton<DamageIndicator>
{
    [SerializeField] private GameObject indicatorPrefab;
    [SerializeField] private float showTime = 3f;

    public void Show(Transform attacker)
    {
        Transform indicator = Instantiate(indicatorPrefab, transform).transform;

        // The attacker seen from the camera, flattened onto the ground: straight ahead points up,
        // to the right turns the arrow clockwise.
        Vector3 local = Camera.main.transform.InverseTransformPoint(attacker.position);
        float angle = Vector3.Angle(Vector3.forward, new Vector3(local.x, 0, local.z));
        if (local.x < 0)
            angle = -angle;
        indicator.localRotation = Quaternion.Euler(0, 0, -angle);

        Destroy(indicator.gameObject, showTime);
    }
}
