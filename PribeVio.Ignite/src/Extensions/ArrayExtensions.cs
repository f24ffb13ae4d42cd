/*
 * Visits every element of an array of any rank by passing the array and the current index vector
 * to a callback. ForEach creates an ArrayTraverse, calls the action at all-zero indices, and then
 * lets Step advance the position like an odometer whose first dimension turns fastest.
 */
using System;

namespace PribeVio.Ignite.Extensions
{
    public static class ArrayExtensions
    {
        public static void ForEach(this Array array, Action<Array, int[]> action)
        {
            // Without this return, an empty array would still get one action call with an index
            // that does not exist.
            if (array.LongLength == 0) return;
            ArrayTraverse walker = new ArrayTraverse(array);
            // The action receives the same Position array on every call, so it must copy the array
            // to keep an index.
            do action(array, walker.Position);
            while (walker.Step());
        }

        internal class ArrayTraverse
        {
            public int[] Position;
            private int[] maxLengths;

            public ArrayTraverse(Array array)
            {
                maxLengths = new int[array.Rank];
                for (int i = 0; i < array.Rank; ++i)
                {
                    maxLengths[i] = array.GetLength(i) - 1;
                }
                Position = new int[array.Rank];
            }

            /// <summary>
            /// For a 2x3 array, position {1,0} steps to {0,1}: dimension 0 is already at its max of
            /// 1, so dimension 1 rises and dimension 0 resets. At {1,2} no dimension can rise, so
            /// Step returns false.
            /// </summary>
            public bool Step()
            {
                for (int i = 0; i < Position.Length; ++i)
                {
                    if (Position[i] < maxLengths[i])
                    {
                        Position[i]++;
                        for (int j = 0; j < i; j++)
                        {
                            Position[j] = 0;
                        }
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
