using UnityEngine;

/// <summary>
/// Has no members, so it only marks a GameObject.
/// </summary>
public class ActiveVoxels : MonoBehaviour
{
}
