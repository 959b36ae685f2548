/*
 * Holds a block type and three byte fields; equality and hashing use only blockType, so two voxels
 * with different energy compare equal.
 */
using System;

[Serializable]
public struct Voxel : IEquatable<Voxel>
{
    public BlockType blockType;
    public byte energy;
    public byte integrity;
    public byte bonusData;

    public bool Equals(Voxel other)
    { return blockType == other.blockType; }
    /// <summary>
    /// A plain BlockType converts to a voxel whose byte fields are all zero.
    /// </summary>
    public static implicit operator Voxel(BlockType block) { return new Voxel { blockType = block }; }
    public static bool operator ==(Voxel v, BlockType b) { return v.blockType == b; }
    public static bool operator !=(Voxel v, BlockType b) { return v.blockType != b; }
    public override bool Equals(object obj) { return obj is Voxel && Equals((Voxel)obj); }
    public override int GetHashCode() { return blockType.GetHashCode(); }
}
