using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Unity.Mathematics;
using UnityEngine;
using Utilities;
using Voxels;

/// <summary>
/// The main component of the voxel game.
/// Manages logic and meshing of voxels.
/// Voxels are accessed with integer coordinates that refer to voxels.
/// WorldToLocal converts world space positions to these coordinates.
/// </summary>
public class VoxelObject : MonoBehaviour, ISerializationCallbackReceiver
{
    #region Settings

    /// <summary>
    /// Serialized settings that can be changed per object (without needing new shared resources)
    /// </summary>
    [Serializable]
    public class MeshedVoxelSettings
    {
        [Tooltip("Voxel mesh material - needs to use a special voxel shader.")]
        public Material material;

        [Tooltip("Color and texture data for rendering voxels.")]
        public VoxelPropertiesSO properties;

        [Tooltip("Class handling updates of voxels with active logic.")]
        public ActiveVoxels voxelLogic;

        [Tooltip("How many voxels are in one mesh. Lower = faster meshing but more meshes.")]
        public int chunkSize = 16;

        [Tooltip("Amount of world space one voxel occupies.")]
        public float voxelScale = 1 / 16f;

        [Tooltip("Maximal number of (highest level of detail) chunk updates in one frame.")]
        public float updatesPerFrame = 2;

        [Tooltip("Collider type for voxel meshes. Non-convex mesh cannot have a rigidbody.")]
        public VoxelMesher.ColliderType colliderType = VoxelMesher.ColliderType.Box;

        [Tooltip("Time between ticks of active voxel logic.")]
        public float tickTime = 1;
    }

    [Header("Mouse over fields to show more information.")]

    [SerializeField] public MeshedVoxelSettings settings;

    [SerializeField]
    [Tooltip("Use PlayerVisionRange class to limit chunk rendering.")]
    private bool limitedVision = false;

    [SerializeField]
    [Tooltip("Don't serialize data for saving prefabs and instantiation.")]
    private bool ignoreSerialization = false;

    [SerializeField]
    [Tooltip("List of voxel data generators; runs when the game starts.")]
    private Generator[] generators;

    [SerializeField, HideInInspector]
    VoxelContainer.SerializedVoxelData[] serializedData;

    [SerializeField, HideInInspector]
    bool isLoaded;

    #endregion

    static bool shaderVariablesSet = false;

    VoxelContainer voxels;
    VoxelMesher mesher;
    float currentTick = 0;

    public Func<Int3, Voxel> Generator { get; set; }

    void OnEnable()
    {
        Setup();
        if (limitedVision)
            PlayerVisionRange.OnVisionUpdate += OnVisionUpdate;
    }

    void OnVisionUpdate(Vector3 worldPos, int range)
    {
        // The player position is rounded in object space without dividing by voxelScale, unlike
        // WorldToLocal, so SetVisibility receives unscaled local units.
        var localPos = (Int3)math.int3(math.round(transform.InverseTransformPoint(worldPos)));
        mesher?.SetVisibility(localPos, range);
    }

    public void Setup()
    {
        if (mesher == null && settings != null)
            mesher = new(
                transform,
                settings.material,
                settings.chunkSize,
                settings.voxelScale,
                settings.colliderType);
        // isLoaded is serialized, so an object restored from prefab data skips the generators and
        // keeps the deserialized voxels; a new container is built only when none exists yet.
        if (!isLoaded)
        {
            if (voxels == null)
                voxels = new(Generator);
            if (generators != null)
                foreach (var item in generators)
                    item.Generate(this);
            isLoaded = true;
        }
        // The flag is static, so global shader arrays are set once for all instances; later
        // objects with different properties do not overwrite them unless OnValidate runs.
        if (!shaderVariablesSet)
            SetShaderVariables();
    }

    private void OnValidate()
    {
        if (settings != null)
            SetShaderVariables();
    }

    #region Color/texture data

    void SetShaderVariables()
    {
        shaderVariablesSet = true;
        if (settings?.properties != null)
        {
            Shader.SetGlobalVectorArray("_voxelColors",
                settings.properties.Properties.Select(p =>
                {
                    var v = p.color;
                    // Colors are scaled by 1/255, turning 0..255 channels into 0..1; for example
                    // 255,128,0,255 becomes 1, about 0.502, 0, 1.
                    return new Vector4(v.r, v.g, v.b, v.a) / 255;
                }).ToArray());
            Shader.SetGlobalFloatArray("_voxelMetallic",
                settings.properties.Properties.Select(p => p.metallic).ToArray());
            Shader.SetGlobalFloatArray("_voxelSmoothness",
                settings.properties.Properties.Select(p => p.smoothness).ToArray());
        }
    }

    #endregion

    void Update()
    {
        currentTick += Time.deltaTime;

        // Pending changes are applied before meshing so this frame's meshes see them; change
        // history is cleared only after the tick so voxel logic can still read this frame's
        // changes.
        voxels.ApplyChanges();
        mesher.CheckPendingMeshes();
        mesher.UpdateMeshes(voxels, settings.updatesPerFrame);


        if (currentTick > settings.tickTime)
        {
            // Subtracting keeps the overshoot, so with tickTime 1 and an accumulated 1.2 the next
            // tick fires 0.8 later and ticks stay on average one per tickTime.
            currentTick -= settings.tickTime;
            // The frame waits for the tick, so no Update applies changes or meshes while voxel
            // logic still runs.
            UpdateVoxels().Wait();
        }
        voxels.ClearChangeHistory();
    }

    Task UpdateVoxels()
    {
        // Voxel logic runs on a worker thread, so OnTick must not call Unity APIs that require the
        // main thread.
        return Task.Run(() => settings.voxelLogic.OnTick(voxels));
    }

    void OnDestroy()
    {
        mesher?.Dispose();
    }

    #region Get/set for voxels

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Voxel Get(in Vector3 worldPos)
    {
        var localPos = WorldToLocal(in worldPos);
        return GetLocal(localPos);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Voxel GetLocal(in Int3 pos)
    {
        return voxels.Get(pos);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Set(in Vector3 worldPos, in Voxel v)
    {
        var localPos = WorldToLocal(in worldPos);
        SetLocal(localPos, v);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetLocal(in Int3 pos, in Voxel v)
    {
        voxels.Set(pos, v);
    }

    #endregion

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Int3 WorldToLocal(in Vector3 worldPos)
    {
        // Dividing by voxelScale turns local units into voxel indices; with scale 1/16 a local
        // point at x 0.5 maps to index 8.
        var localPos = math.int3(math.round(transform.InverseTransformPoint(worldPos) / settings.voxelScale));
        return (Int3)localPos;
    }

    public bool IsMeshingInProgress()
    {
        // With no mesher the comparison is on a null int, which yields false.
        return mesher?.DirtyChunkCount > 0;
    }

    #region Serialization

    /// <summary>
    /// Prepare serialized fields for saving prefab data
    /// </summary>
    public void OnBeforeSerialize()
    {
        if (ignoreSerialization)
            return;
        if (isLoaded)
        {
            // Changes are applied first so the saved data includes edits still pending.
            voxels.ApplyChanges();
            // Voxel data is serialized
            serializedData = voxels.Serialize();
        }
    }

    /// <summary>
    /// Restore voxel data from serialized fields
    /// </summary>
    public void OnAfterDeserialize()
    {
        if (ignoreSerialization)
            return;
        if (isLoaded)
        {
            // Only data that was loaded is rebuilt; the null second argument means no generator is
            // attached after deserialization.
            voxels = new(serializedData, null);
            voxels.ClearChangeHistory();
        }
    }

    public void ImportData(VoxelContainer.SerializedVoxelData[] data)
    {
        // Setting isLoaded keeps the imported voxels: Setup skips the generators before the mesher
        // is forced to finish all chunks.
        isLoaded = true;
        serializedData = data;
        voxels = new(data, null);
        voxels.ApplyChanges();
        Setup();
        mesher.ForceCompletion(voxels, false);
    }

    #endregion

    private void OnDisable()
    {
        if (limitedVision)
            PlayerVisionRange.OnVisionUpdate -= OnVisionUpdate;
        // The mesher is disposed here and again in OnDestroy, so Dispose must tolerate being
        // called twice.
        mesher?.Dispose();
    }
}
