/*
 * Integer three-part coordinates that convert implicitly from a tuple or a Unity.Mathematics int3,
 * and to an int3 or a Vector3. Equality and hashing use all three parts, so equal coordinates find
 * the same dictionary entry. Two extension methods write a bool-as-0-or-1 product and an addition
 * as chained calls.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

namespace Utilities
{
    /// <summary>
    /// Integer voxel or chunk coordinates; usable as a dictionary key.
    /// </summary>
    [Serializable]
    public struct Int3 : IEquatable<Int3>
    {
        public int x, y, z;

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator Int3((int x, int y, int z) t) { return new Int3(t.x, t.y, t.z); }
        public static implicit operator Int3(int3 v) { return new Int3(v.x, v.y, v.z); }
        public static implicit operator int3(Int3 v) { return new int3(v.x, v.y, v.z); }
        public static implicit operator Vector3(Int3 v) { return new Vector3(v.x, v.y, v.z); }

        /// <summary>
        /// Scales each part, e.g. (1, 0, -2) * 16 gives (16, 0, -32).
        /// </summary>
        public static Int3 operator *(Int3 v, int s) { return new Int3(v.x * s, v.y * s, v.z * s); }

        public bool Equals(Int3 other) { return x == other.x && y == other.y && z == other.z; }
        public override bool Equals(object obj) { return obj is Int3 other && Equals(other); }
        public static bool operator ==(Int3 a, Int3 b) { return a.Equals(b); }
        public static bool operator !=(Int3 a, Int3 b) { return !a.Equals(b); }
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
        public override string ToString() { return $"({x}, {y}, {z})"; }
    }

    /// <summary>
    /// Plain arithmetic written as calls, for chained index expressions; a bool counts as 1 or 0.
    /// </summary>
    public static class ArithmeticExtensions
    {
        /// <summary>
        /// E.g. (y &gt; 0).Times(16).Plus(3) gives 19 when the test holds and 3 otherwise.
        /// </summary>
        public static int Times(this bool b, int n) { return b ? n : 0; }
        public static int Plus(this int a, int n) { return a + n; }
    }
}
