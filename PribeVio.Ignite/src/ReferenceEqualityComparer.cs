/*
 * Compares objects by reference: `==` on object operands ignores overloaded operators.
 */
using System.Collections.Generic;

namespace PribeVio.Ignite
{
    internal class ReferenceEqualityComparer : EqualityComparer<object>
    {
        public override bool Equals(object x, object y)
        {
            return x == y;
        }

        public override int GetHashCode(object obj)
        {
            // Null hashes to 0.
            if (obj == null) return 0;
            return obj.GetHashCode();
        }
    }
}
