/*
 * Stores a chunk position as three serialized ints, exposed together as an Int3, and carries a
 * level of detail.
 */
using UnityEngine;
using Utilities;

public class ChunkTag : MonoBehaviour
{
    [SerializeField] private int x, y, z;
    public Int3 Position { get => new Int3(x, y, z);
        set
        {
            x = value.x;
            y = value.y;
            z = value.z;
        }
    }
    [SerializeField] public int LodLevel;
}
