/*
 * An asset created from the editor menu that holds an array of colour, metallic and smoothness
 * settings and offers it read-only.
 */
using UnityEngine;

namespace Voxels {
    [CreateAssetMenu]
    public class VoxelPropertiesSO : ScriptableObject {
        [SerializeField] private VoxelProperties[] properties;
        public VoxelProperties[] Properties => properties;
        
        [System.Serializable]
        public struct VoxelProperties {
            public Color32 color;
            [Range(0f, 1f)] public float metallic;
            [Range(0f, 1f)] public float smoothness;
        }
    }
}
