// Stand-in for the game engine (not the engine's code): Unity.Mathematics int3, float3, float2, bool3, math, noise.
#pragma warning disable CS8981 // lower-case type names as the engine has them
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct bool3
    {
        public bool x, y, z;
        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct int3 : IEquatable<int3>
    {
        public int x, y, z;
        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public int3(int v) : this(v, v, v) { }
        public static int3 operator +(int3 a, int3 b) => new int3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static int3 operator +(int3 a, int b) => new int3(a.x + b, a.y + b, a.z + b);
        public static int3 operator +(int a, int3 b) => b + a;
        public static int3 operator -(int3 a, int3 b) => new int3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static int3 operator -(int3 a, int b) => new int3(a.x - b, a.y - b, a.z - b);
        public static int3 operator -(int a, int3 b) => new int3(a - b.x, a - b.y, a - b.z);
        public static int3 operator -(int3 a) => new int3(-a.x, -a.y, -a.z);
        public static int3 operator *(int3 a, int3 b) => new int3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static int3 operator *(int3 a, int b) => new int3(a.x * b, a.y * b, a.z * b);
        public static int3 operator *(int a, int3 b) => b * a;
        public static int3 operator /(int3 a, int3 b) => new int3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static int3 operator /(int3 a, int b) => new int3(a.x / b, a.y / b, a.z / b);
        public static int3 operator /(int a, int3 b) => new int3(a / b.x, a / b.y, a / b.z);
        // With a float the result is a float3, as the scripts' mixed arithmetic expects.
        public static float3 operator +(int3 a, float b) => (float3)a + b;
        public static float3 operator +(float a, int3 b) => a + (float3)b;
        public static float3 operator -(int3 a, float b) => (float3)a - b;
        public static float3 operator -(float a, int3 b) => a - (float3)b;
        public static float3 operator *(int3 a, float b) => (float3)a * b;
        public static float3 operator *(float a, int3 b) => (float3)b * a;
        public static float3 operator /(int3 a, float b) => (float3)a / b;
        public static bool3 operator ==(int3 a, int3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(int3 a, int3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public bool Equals(int3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is int3 v && Equals(v);
        public override int GetHashCode() => (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
        public override string ToString() => $"int3({x}, {y}, {z})";
    }

    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float v) : this(v, v, v) { }
        public float2 xz => new float2(x, z);
        // A float or int3 widens to a float3, so float3 with a scalar uses the float3 operators.
        public static implicit operator float3(float v) => new float3(v);
        public static implicit operator float3(int3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static bool3 operator ==(float3 a, float3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(float3 a, float3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
    }

    public static class math
    {
        public static int3 int3(int x, int y, int z) => new int3(x, y, z);
        public static int3 int3(float3 v) => new int3((int)v.x, (int)v.y, (int)v.z);
        public static float3 float3(float x, float y, float z) => new float3(x, y, z);
        public static float3 float3(float v) => new float3(v);
        public static float round(float f) => (float)Math.Round(f);
        public static float3 round(float3 v) => new float3(round(v.x), round(v.y), round(v.z));
        public static int min(int a, int b) => a < b ? a : b;
        public static float min(float a, float b) => a < b ? a : b;
        public static int max(int a, int b) => a > b ? a : b;
        public static float max(float a, float b) => a > b ? a : b;
        public static int clamp(int v, int lo, int hi) => max(lo, min(hi, v));
        public static float clamp(float v, float lo, float hi) => max(lo, min(hi, v));
        public static float pow(float f, float p) => (float)Math.Pow(f, p);
        public static bool any(bool3 b) => b.x || b.y || b.z;
    }

    public static class noise
    {
        // 2D simplex noise: the plane is split into triangles by skewing; each of the three corners of
        // the triangle holding the point gives a hashed unit gradient, faded out with distance.
        // Result is about -1..1 and is 0 at every lattice corner.
        public static float snoise(float2 v)
        {
            // The corner gradients come from this stub's own hash, so the values differ from
            // Unity's snoise at the same point, though they keep its rough range and its zeros at
            // the lattice corners.
            const double F2 = 0.36602540378443865, G2 = 0.21132486540518713; // (sqrt3-1)/2, (3-sqrt3)/6
            double s = (v.x + v.y) * F2;
            int i = (int)Math.Floor(v.x + s), j = (int)Math.Floor(v.y + s);
            double t = (i + j) * G2;
            double x0 = v.x - (i - t), y0 = v.y - (j - t);
            int i1 = x0 > y0 ? 1 : 0, j1 = 1 - i1;
            double sum = Corner(i, j, x0, y0)
                + Corner(i + i1, j + j1, x0 - i1 + G2, y0 - j1 + G2)
                + Corner(i + 1, j + 1, x0 - 1 + 2 * G2, y0 - 1 + 2 * G2);
            return (float)(sum * 99.2);
        }

        static double Corner(int i, int j, double x, double y)
        {
            double f = 0.5 - x * x - y * y;
            if (f <= 0) return 0;
            uint h = (uint)i * 0x8DA6B343u ^ (uint)j * 0xD8163841u;
            h = (h ^ (h >> 15)) * 0x2C1B3C6Du;
            h ^= h >> 12;
            double a = (h & 63) * (Math.PI / 32); // one of 64 gradient directions
            f *= f;
            return f * f * (Math.Cos(a) * x + Math.Sin(a) * y);
        }
    }
}
