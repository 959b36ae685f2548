using UnityEngine;

/// <summary>
/// Continuous voxelization of an animated SkinnedMeshRenderer
/// </summary>
public partial class VoxelizeAnimatedMesh : MonoBehaviour
{
    private const float Epsilon = 0.0001f;

    [SerializeField]
    SkinnedMeshRenderer originalRend;

    [SerializeField]
    VoxelObject.MeshedVoxelSettings settings;

    void Start()
    {
        StartCoroutine(Voxelize());
    }

    public static bool Intersect(Vector3 p1, Vector3 p2, Vector3 p3, Ray ray)
    {
        // Intersection algorithm from here: https://www.scratchapixel.com/lessons/3d-basic-rendering/ray-tracing-rendering-a-triangle/moller-trumbore-ray-triangle-intersection.html
        var edgeP1P2 = p2 - p1;
        var edgeP1P3 = p3 - p1;

        var pvec = Vector3.Cross(ray.direction, edgeP1P3);
        // det is the scalar triple product; near zero means the ray lies in or parallel to the
        // triangle plane.
        var det = Vector3.Dot(edgeP1P2, pvec);

        //Ray and triangle are parallel if det is close to 0
        if (det > -Epsilon && det < Epsilon)
        {
            return false;
        }
        var invDet = 1f / det;

        // First barycentric coordinates
        var tvec = ray.origin - p1;
        var u = Vector3.Dot(tvec, pvec) * invDet;
        // u and v are barycentric weights; a hit needs both non-negative with a sum of at most 1.
        if (u < 0 || u > 1)
            return false;

        var qvec = Vector3.Cross(tvec, edgeP1P2);
        var v = Vector3.Dot(ray.direction, qvec) * invDet;
        if (v < 0 || u + v > 1)
            return false;
        // This value is the distance along the ray; hits behind the origin or within Epsilon of it
        // are rejected.
        if (Vector3.Dot(edgeP1P3, qvec) * invDet > Epsilon)
        {
            return true;
        }

        return false;
    }
}
