/*
 * Finds the ground point under a horizontal position by casting straight down from height 100 over
 * 500 units, optionally limited to a layer mask; a miss returns Vector3.zero.
 */
using UnityEngine;

public static class HelperFunctions
{
    public static Vector3 FindYPosition(Vector3 pos)
    {
        RaycastHit hit;
        // ~0 sets every bit, so all layers can be hit.
        if (Physics.Raycast(new Vector3(pos.x, 100f, pos.z), -Vector3.up, out hit, 500f, ~0))
        {
            return hit.point;
        }

        return Vector3.zero;
    }
    public static Vector3 FindYPositionOnLayer(Vector3 pos, LayerMask mask)
    {
        RaycastHit hit;
        if (Physics.Raycast(new Vector3(pos.x, 100f, pos.z), -Vector3.up, out hit, 500f, mask))
        {
            return hit.point;
        }
        return Vector3.zero;
    }
}
