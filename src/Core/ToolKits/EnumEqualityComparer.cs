/*
 * Equality comparer for enum types that defers equality to EqualityComparer<T>.Default and hashing
 * to the value's own GetHashCode.
 */
using System;
using System.Collections.Generic;

namespace Core.ToolKits
{
    public class EnumEqualityComparer<T> : IEqualityComparer<T> where T : Enum
    {
        public bool Equals(T x, T y)
        {
            return EqualityComparer<T>.Default.Equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return obj.GetHashCode();
        }
    }
}
