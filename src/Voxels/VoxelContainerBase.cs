/*
 * Sparse voxel grid keyed by Int3 that stores only values differing from DefaultValue and answers
 * all other positions through a generator, which by default returns DefaultValue. Writes are
 * two-phase: Set only queues a change, and ApplyChanges replays the queue in order through the
 * virtual ApplySet so subclasses can react to each applied value. Applied changes are appended to
 * a change history that persists until ClearChangeHistory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Voxels
{
    public class VoxelContainerBase<T> where T : IEquatable<T>
    {
        protected Dictionary<Utilities.Int3, T> voxels;
        List<Utilities.Int3> changeHistory = new List<Utilities.Int3>();
        /// <summary>
        /// Used so we can refer back to it when comparing the object to another (that isn't linked to a main object).
        /// </summary>
        public T DefaultValue { get; private set; }
        Func<Utilities.Int3, T> generator;

        List<(Utilities.Int3, T)> pendingChanges = new List<(Utilities.Int3, T)>();

        public VoxelContainerBase(Func<Utilities.Int3, T> generator = null, T defaultValue = default)
        {
            voxels = new Dictionary<Utilities.Int3, T>();
            DefaultValue = defaultValue;
            if (generator == null)
                this.generator = ReturnDefault;
            else
                this.generator = generator;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private T ReturnDefault(Utilities.Int3 pos)
        {
            return DefaultValue;
        }

        public T Get(in Utilities.Int3 pos)
        {
            if (voxels.TryGetValue(pos, out T voxel))
                return voxel;
            // Generated values are not cached; each call for an absent position runs the generator
            // again.
            return generator(pos);
        }

        public void Set(in Utilities.Int3 pos, in T val)
        {
            pendingChanges.Add((pos, val));
        }

        /// <summary>
        /// Writing DefaultValue removes the entry instead of storing it. A position is recorded
        /// only when a value was stored or an existing entry removed, so resetting an absent
        /// position leaves no record. The history is a list, so a position changed twice appears
        /// twice.
        /// </summary>
        protected virtual void ApplySet(in Utilities.Int3 pos, in T val)
        {
            bool isMember = true;
            if (val.Equals(DefaultValue))
            {
                isMember = voxels.Remove(pos);
            }
            else
            {
                voxels[pos] = val;
            }

            if (isMember)
                changeHistory.Add(pos);
        }

        public void ApplyChanges()
        {
            // Queued changes apply in order, so for a repeated position the last one wins.
            foreach (var (pos, val) in pendingChanges)
                ApplySet(pos, val);
            pendingChanges.Clear();
        }

        public IReadOnlyCollection<Utilities.Int3> CurrentChangeHistory()
        {
            // The read-only wrapper views the live list, so it reflects later additions and
            // clears.
            return changeHistory.AsReadOnly();
        }

        public int ChangeHistoryCount => changeHistory.Count;

        public void ClearChangeHistory()
        {
            changeHistory.Clear();
        }

        public override string ToString()
        {
            return "{" + voxels.Count + " voxels}";
        }

        public IEnumerable<KeyValuePair<Utilities.Int3, T>> Iterate()
        {
            foreach (var voxel in voxels)
            {
                yield return voxel;
            }
        }
    }
}
