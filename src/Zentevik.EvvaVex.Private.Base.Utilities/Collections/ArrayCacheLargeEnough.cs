using System;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
    /// <summary>
    /// Thread-safe cache of arrays: Alloc gives an array of at least the size asked for,
    /// reusing one freed before when it is large enough.
    /// </summary>
    public class ArrayCacheLargeEnough<T>
    {
        private readonly List<T[]> freeArrays = new List<T[]>();

        public T[] Alloc(int size)
        {
            lock (freeArrays)
            {
                for (int i = 0; i < freeArrays.Count; i++)
                {
                    if (freeArrays[i].Length >= size)
                    {
                        T[] array = freeArrays[i];
                        freeArrays.RemoveAt(i);
                        return array;
                    }
                }
            }
            return new T[size];
        }

        /// <summary>
        /// Clears the array, keeps it for reuse and sets the reference to null.
        /// </summary>
        public void Free(ref T[] array)
        {
            if (array != null)
            {
                Array.Clear(array, 0, array.Length);
                lock (freeArrays)
                {
                    freeArrays.Add(array);
                }
                array = null;
            }
        }
    }
}
