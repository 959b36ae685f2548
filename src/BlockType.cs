/// <summary>
/// The kind of a voxel. Air is NULL, so a mined voxel is empty for the mesher.
/// </summary>
public enum BlockType : byte
{
    NULL = 0,
    Air = 0,
    Bedrock,
    Stone,
    Dirt,
    Grass,
    Wood,
    Sand,
    Snow
}
