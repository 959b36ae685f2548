using UnityEngine;

public static class DamageIndicatorSystem
{
    /// <summary>
    /// True when the object is in front of the main camera and inside its view.
    /// </summary>
    public static bool CheckIfObjectInSight(Transform obj)
    {
        Vector3 p = Camera.main.WorldToViewportPoint(obj.position);
        return p.z > 0 && p.x >= 0 && p.x <= 1 && p.y >= 0 && p.y <= 1;
    }

    public static void CreateIndicator(Transform attacker)
    {
        Singleton<DamageIndicator>.Instance.Show(attacker);
    }
}
