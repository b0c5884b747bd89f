/*
 * Immutable pair of a float value and a dirty flag; dirty returns one shared instance with value 0
 * and the flag set, so marking a stat dirty allocates nothing.
 */
using System.Runtime.CompilerServices;

namespace Characters.Common
{
    public class DirtyFlagStats
    {
        public readonly float Value;
        public readonly bool IsDirty;

        public DirtyFlagStats(float value, bool isDirty)
        {
            Value = value;
            IsDirty = isDirty;
        }

        private static readonly DirtyFlagStats DirtyInstance = new DirtyFlagStats(0, true);

        public static DirtyFlagStats dirty
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => DirtyInstance;
        }
    }
}
