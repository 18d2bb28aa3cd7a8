using System;
using System.Collections.Generic;
using System.Linq;

namespace Mirovex.Core.Interface.Algorithms
{
    /// <summary>
    /// Quickselect median over a private copy of the data. The copy is reordered as it works, and
    /// the caller's list is left untouched.
    /// </summary>
    public class Median
    {
        private double[] _data;
        private int _size;
        private int _medi;
        private Random _rand;

        /// <summary>
        /// Counts every selectK call, including recursive ones. It is reset only by the list
        /// constructor, so it keeps growing across later FindMedian calls.
        /// </summary>
        public int iterations { get; private set; }
        public int foundindex { get; private set; }

        // for unit tests
        public Median()
        {
            _data = null;
            _size = -1;
            _medi = -1;
        }

        public Median(List<double> data)
        {
            // The data is copied to an array because partitioning swaps elements in place.
            _data = data.Select(element => element).ToArray(); ;
            _size = data.Count;
            _medi = -1;
            iterations = 0;
            foundindex = 0;
        }

        /// <summary>
        /// Returns the middle value of the list, averaging the two middle values when the count is
        /// even. A null or empty list gives 0.0, so a caller cannot tell an empty input from a true
        /// median of zero.
        /// </summary>
        public static double FindMedianSort(List<double> data)
        {
            int size = (data != null) ? data.Count : 0;
            if (size <= 0)
            {
                return 0.0;
            }

            // The sort is done in place, so the caller's list comes back reordered.
            data.Sort();

            // An even count has no single middle. For 4 items, the average of indexes 2 and 1 is
            // returned.
            if ((size & 0x1) == 0)
            {
                return (data[size / 2] + data[(size / 2) - 1]) / 2.0;
            }
            else
            {
                return data[(size - 1) / 2];
            }
        }


        /// <summary>
        /// Replaces the loaded data with a copy of the new list before selecting.
        /// </summary>
        public double FindMedian(List<double> data)
        {
            // copy as am going to need to reorder elements
            _data = data.Select(element => element).ToArray(); 
            _size = data.Count;

            return FindMedian();
        }


        /// <summary>
        /// Find Median using the quick selection algorithm (O(N))
        /// </summary>
        /// <see cref="https://en.wikipedia.org/wiki/Quickselect"/>
        public double FindMedian()
        {
            if (_rand == null)
            {
                // The generator is seeded from a new Guid rather than the clock, so instances
                // created close together do not share pivot sequences.
                _rand = new Random(Guid.NewGuid().GetHashCode());
            }

            int left = 0;
            int right = _size - 1;
            // The target index is size/2. For an odd count this is the middle, e.g. 5 gives index
            // 2. For an even count it is the upper middle, e.g. 4 gives index 2, and the two
            // middles are never averaged here.
            int median = (int)(Math.Floor((double)_size / 2.0));
            _medi  = median;

            return selectK(left, right, median);
        }


        // return the k'th element between left and right (or Kth smallest element in list)
        private double selectK(int left, int right, int k)
        {
            Double retval;

            // Incremented on entry, so a single-element range still counts as one iteration.
            ++iterations;
            if (left == right)
            {
                retval = _data[left];
            }
            else
            {
                // Next's upper bound is exclusive, hence right + 1, so any index in [left, right]
                // can be the pivot.
                int pivotIndex = _rand.Next(left, right + 1);
                swap(left, pivotIndex);
                pivotIndex = partition(left, right);

                // debug
                foundindex = pivotIndex;

                // Recursion continues only on the side that holds k.
                if (k <= pivotIndex)
                {
                    retval = selectK(left, pivotIndex, k);
                }
                else
                {
                    retval = selectK(pivotIndex + 1, right, k);
                }
            }

            return retval;
        }


        /// <summary>
        /// Partitions _data[p.._i] around the value at p, with two indexes moving toward each
        /// other, and returns the index where they meet. Elements are compared after scaling by
        /// 100000.0.
        /// </summary>
        private int partition(int p, int i)
        {
            // Candidate pivot, element at position p
            double pivot = _data[p] * 100000.0;

            // pre move pointer left and increment pointers before comparisons
            p--;
            i++;

            while (true)
            {
                while (_data[++p] * 100000.0 < pivot) { }   // while at element < pivot, increment p pointer
                while (_data[--i] * 100000.0 > pivot) { }   // while at element > pivot, decrement i pointer

                if (p < i)
                {
                    // swap if we have not crossed
                    swap(p, i);
                    continue;
                }

                // crossed or at same position
                return i;
            }
        }


        private void swap(int j, int k)
        {
            double tmp = _data[j];
            _data[j] = _data[k];
            _data[k] = tmp;
        }
    }
}
