/*
 * Moves linearly from start to end over t and lifts the point by an arc, so height 2 adds 2 at t =
 * 0.5 and nothing at either end.
 */
using UnityEngine;
using System;

public class MathParabola
{
    public static Vector3 Parabola(Vector3 start, Vector3 end, float height, float t)
    {
        Func<float, float> f = x => -4 * height * x * x + 4 * height * x;

        var mid = Vector3.Lerp(start, end, t);

        return new Vector3(mid.x, f(t) + Mathf.Lerp(start.y, end.y, t), mid.z);
    }
}
