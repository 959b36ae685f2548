// Stand-in for the game engine (not the engine's code): Mesh, writable mesh data, mesh filter and renderers.
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    [System.Flags]
    public enum MeshUpdateFlags { Default = 0, DontValidateIndices = 1, DontResetBoneBounds = 2, DontNotifyMeshUsers = 4, DontRecalculateBounds = 8 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum VertexAttribute { Position, Normal, Tangent, Color, TexCoord0, TexCoord1, TexCoord2, TexCoord3, BlendWeight, BlendIndices }
    public enum VertexAttributeFormat { Float32, Float16, UNorm8, SNorm8, UNorm16, SNorm16, UInt8, SInt8, UInt16, SInt16, UInt32, SInt32 }

    public struct VertexAttributeDescriptor
    {
        public VertexAttribute attribute { get; set; }
        public VertexAttributeFormat format { get; set; }
        public int dimension { get; set; }
        public int stream { get; set; }
        public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position,
            VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0)
        {
            this.attribute = attribute; this.format = format; this.dimension = dimension; this.stream = stream;
        }
        internal int Bytes => dimension * (format switch
        {
            VertexAttributeFormat.Float32 or VertexAttributeFormat.UInt32 or VertexAttributeFormat.SInt32 => 4,
            VertexAttributeFormat.UNorm8 or VertexAttributeFormat.SNorm8 or VertexAttributeFormat.UInt8 or VertexAttributeFormat.SInt8 => 1,
            _ => 2
        });
    }

    public struct SubMeshDescriptor
    {
        public int indexStart { get; set; }
        public int indexCount { get; set; }
        public int baseVertex { get; set; }
        public MeshTopology topology { get; set; }
        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
        {
            this.indexStart = indexStart; this.indexCount = indexCount; this.topology = topology; baseVertex = 0;
        }
    }
}

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    /// <summary>
    /// Unlike Unity's Mesh, this one keeps a single triangle list with positions, normals and uv
    /// only: it has no submeshes, tangents, colors or other channels, and no index format or
    /// topology.
    /// </summary>
    public sealed class Mesh : Object
    {
        [SerializeField] internal Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] internal Vector3[] m_Normals = new Vector3[0];
        [SerializeField] internal Vector2[] m_UV = new Vector2[0];
        [SerializeField] internal int[] m_Triangles = new int[0];
        [SerializeField] private Bounds m_Bounds;

        public Vector3[] vertices { get => Copy(m_Vertices); set => m_Vertices = Copy(value); }
        public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = Copy(value); }
        public Vector2[] uv { get => Copy(m_UV); set => m_UV = Copy(value); }
        public int[] triangles { get => Copy(m_Triangles); set { m_Triangles = Copy(value); RecalculateBounds(); } }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
        public int vertexCount => m_Vertices?.Length ?? 0;

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_UV = new Vector2[0]; m_Triangles = new int[0];
            m_Bounds = default;
        }

        public void RecalculateBounds()
        {
            m_Bounds = default;
            for (int i = 0; i < vertexCount; i++)
                if (i == 0) m_Bounds = new Bounds(m_Vertices[0], Vector3.zero);
                else m_Bounds.Encapsulate(m_Vertices[i]);
        }

        internal Mesh Duplicate(string newName) => new Mesh
        {
            name = newName, m_Vertices = Copy(m_Vertices), m_Normals = Copy(m_Normals), m_UV = Copy(m_UV),
            m_Triangles = Copy(m_Triangles), m_Bounds = m_Bounds
        };

        internal class Store
        {
            public int vertexCount;
            public VertexAttributeDescriptor[] attributes = new VertexAttributeDescriptor[0];
            public NativeArray<byte>[] streams = new NativeArray<byte>[4];
            public int[] strides = new int[4];
            public NativeArray<byte> index;
            public IndexFormat indexFormat;
            public List<SubMeshDescriptor> subMeshes = new List<SubMeshDescriptor>();

            public void Free()
            {
                for (int i = 0; i < 4; i++)
                    if (streams[i].IsCreated) { streams[i].Dispose(); streams[i] = default; }
                if (index.IsCreated) { index.Dispose(); index = default; }
            }
        }

        public struct MeshDataArray : System.IDisposable
        {
            internal MeshData[] items;
            public int Length => items?.Length ?? 0;
            public MeshData this[int index] => items[index];
            public void Dispose()
            {
                if (items == null) return;
                foreach (var d in items) d.store.Free();
            }
        }

        public struct MeshData
        {
            internal Store store;
            public int vertexCount => store.vertexCount;
            public int subMeshCount
            {
                get => store.subMeshes.Count;
                set
                {
                    while (store.subMeshes.Count > value) store.subMeshes.RemoveAt(store.subMeshes.Count - 1);
                    while (store.subMeshes.Count < value) store.subMeshes.Add(default);
                }
            }

            // Interleaved per stream, attributes in the given order.
            public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
            {
                var s = store;
                for (int i = 0; i < 4; i++)
                    if (s.streams[i].IsCreated) { s.streams[i].Dispose(); s.streams[i] = default; }
                s.vertexCount = vertexCount;
                s.attributes = (VertexAttributeDescriptor[])attributes.Clone();
                s.strides = new int[4];
                // Attribute sizes are summed here with no check, while Unity rejects an attribute
                // whose size is not a multiple of 4 bytes, such as a Float16 of dimension 3 (6
                // bytes).
                foreach (var a in attributes) s.strides[a.stream] += a.Bytes;
                for (int i = 0; i < 4; i++)
                    if (s.strides[i] > 0) s.streams[i] = new NativeArray<byte>(vertexCount * s.strides[i], Allocator.Persistent);
            }

            public void SetIndexBufferParams(int indexCount, IndexFormat format)
            {
                if (store.index.IsCreated) store.index.Dispose();
                store.indexFormat = format;
                store.index = new NativeArray<byte>(indexCount * (format == IndexFormat.UInt16 ? 2 : 4), Allocator.Persistent);
            }

            public NativeArray<T> GetVertexData<T>(int stream = 0) where T : struct => store.streams[stream].Reinterpret<T>(1);
            public NativeArray<T> GetIndexData<T>() where T : struct => store.index.Reinterpret<T>(1);

            public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
            {
                // Here a larger index grows subMeshCount and the flags are ignored, while Unity's
                // SetSubMesh requires index below subMeshCount and by default recalculates the
                // submesh bounds.
                if (subMeshCount <= index) subMeshCount = index + 1;
                store.subMeshes[index] = desc;
            }
        }

        public static MeshDataArray AllocateWritableMeshData(int meshCount)
        {
            var items = new MeshData[meshCount];
            for (int i = 0; i < meshCount; i++) items[i] = new MeshData { store = new Store() };
            return new MeshDataArray { items = items };
        }

        // Reads positions, normals and uv (Float32 only) and the indices of every submesh into the mesh.
        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh mesh, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            // Only data[0] is read, and anything that is not Float32 or not position, normal or
            // TexCoord0 is dropped. The indices of all submeshes are joined into one triangle list
            // whatever their topology, whereas Unity keeps every channel, format, submesh and
            // topology.
            var s = data[0].store;
            int n = s.vertexCount;
            var offsets = new int[4];
            mesh.Clear();
            foreach (var a in s.attributes)
            {
                int off = offsets[a.stream];
                offsets[a.stream] += a.Bytes;
                if (a.format != VertexAttributeFormat.Float32) continue;
                var f = s.streams[a.stream].Reinterpret<float>(1);
                int stride = s.strides[a.stream] / 4, o = off / 4;
                if (a.attribute == VertexAttribute.Position || a.attribute == VertexAttribute.Normal)
                {
                    var v = new Vector3[n];
                    for (int i = 0; i < n; i++)
                        v[i] = new Vector3(f[i * stride + o], a.dimension > 1 ? f[i * stride + o + 1] : 0, a.dimension > 2 ? f[i * stride + o + 2] : 0);
                    if (a.attribute == VertexAttribute.Position) mesh.m_Vertices = v; else mesh.m_Normals = v;
                }
                else if (a.attribute == VertexAttribute.TexCoord0)
                {
                    var v = new Vector2[n];
                    for (int i = 0; i < n; i++) v[i] = new Vector2(f[i * stride + o], a.dimension > 1 ? f[i * stride + o + 1] : 0);
                    mesh.m_UV = v;
                }
            }
            var tris = new List<int>();
            bool wide = s.indexFormat == IndexFormat.UInt32;
            var i16 = wide ? default : s.index.Reinterpret<ushort>(1);
            var i32 = wide ? s.index.Reinterpret<int>(1) : default;
            foreach (var sm in s.subMeshes)
                for (int i = sm.indexStart; i < sm.indexStart + sm.indexCount; i++)
                    tris.Add(sm.baseVertex + (wide ? i32[i] : i16[i]));
            mesh.m_Triangles = tris.ToArray();
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) mesh.RecalculateBounds();
            data.Dispose();
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        private bool ownMesh;
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; ownMesh = false; } }
        // The first read makes this filter its own copy of the shared mesh (or a new empty one).
        public Mesh mesh
        {
            get
            {
                if (!ownMesh || m_Mesh == null)
                {
                    m_Mesh = m_Mesh == null ? new Mesh() : m_Mesh.Duplicate(m_Mesh.name + " Instance");
                    ownMesh = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; ownMesh = value != null; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        private bool ownMaterial;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_Material; set { m_Material = value; ownMaterial = false; } }
        // The first read makes this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!ownMaterial && m_Material != null)
                {
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    ownMaterial = true;
                }
                return m_Material;
            }
            set { m_Material = value; ownMaterial = value != null; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        // Copies the current shape (no bones here, so the shared mesh), optionally scaled by the transform.
        public void BakeMesh(Mesh mesh, bool useScale = false)
        {
            mesh.Clear();
            if (m_Mesh == null) return;
            var v = m_Mesh.vertices;
            if (useScale)
                for (int i = 0; i < v.Length; i++) v[i] = Vector3.Scale(v[i], transform.lossyScale);
            mesh.m_Vertices = v;
            mesh.m_Normals = m_Mesh.normals;
            mesh.m_UV = m_Mesh.uv;
            mesh.m_Triangles = m_Mesh.triangles;
            mesh.RecalculateBounds();
        }
    }
}
