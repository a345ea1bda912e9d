/*
 * Finds how many thresholds in a row a sample set still satisfies for more than a given share of
 * its samples. GetLimit sorts the samples in place with a heap sort, ascending for warn 0 and 1
 * and descending otherwise. It then narrows them threshold by threshold to a prefix ending at the
 * first sample that meets the warn mode's comparison. At the first threshold whose prefix falls to
 * prozent of the original count or below, it returns the number of thresholds passed and
 * MeanElements.GetHarmonicMean of the last prefix that passed.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using System;
using System.Collections.Generic;
using System.Linq;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits.BaseLimit
{
    internal static class LimitBaseToTimit
    {
        /// <summary>
        /// 0 = equalThan
        /// 1 = lessThan
        /// 2 = biggerThan
        /// </summary>
        internal static KeyValuePair<double, double> GetLimit(Span<double> set, double prozent,int warn, double[] limit)
        {
            double lastSucessLimitVal = 0;
            int i = 0;
            // A Span refers to the caller's memory, so this sort reorders the caller's data as
            // well.
            set = Transform(set, warn);
            int totalLength = set.Length;
            // Example with warn 1, samples {5,1,3,2,4}, limit {2,4}, prozent 0.3: sorted to
            // {1,2,3,4,5}; limit 2 cuts to {1,2,3} (3 > 1.5); limit 4 finds no larger value and
            // keeps {1,2,3}, so the key is 2 and the mean is taken over {1,2,3}.
            for (i = 0; i < limit.Length; i++)
            {
                // Holds the prefix from before this cut, so a failing threshold can report the
                // mean of the last passing set.
                var diffUnderset = set;
                set = GetUnderSet(set, limit[i], warn);
                // The prefix must be non-empty and hold more than prozent of the full sample
                // set.
                if (set.Length > 0 && set.Length > prozent * totalLength)
                {
                    lastSucessLimitVal = limit[i];
                }
                else
                {
                    // Only a positive threshold value counts as an earlier pass; otherwise the
                    // result is (0, 0.0). The key i equals the number of thresholds that passed.
                    if(lastSucessLimitVal > 0)
                        return new KeyValuePair<double, double>(i, MeanElements.GetHarmonicMean(diffUnderset.ToArray()));
                    else
                        return new KeyValuePair<double, double>(0, 0.0);
                }
            }
            // Every threshold passed, so the key is the full threshold count.
            return new KeyValuePair<double, double>(limit.Length, MeanElements.GetHarmonicMean(set.ToArray()));
        }
        private static Span<double> Transform(Span<double> set, int warn)
        {
            switch (warn)
            {
                case 0:
                    return SortMax(set);
                case 1:
                    return SortMax(set);
                default:
                    return SortMin(set);

            }
        }
        /// <summary>
        /// Min-heap sort: each round swaps the current minimum to the end of the shrinking heap,
        /// leaving the span in descending order.
        /// </summary>
        private static Span<double> SortMin(Span<double> set)
        {
            int n = set.Length;
            for (int i = n / 2 - 1; i >= 0; i--)
                HeapifyMin(set, n, i);

            for (int i = n - 1; i >= 0; i--)
            {
                double temp = set[0];
                set[0] = set[i];
                set[i] = temp;

                HeapifyMin(set, i, 0);
            }
            return set;
        }
        /// <summary>
        /// Sifts the value at index down until it is no larger than its children within the first
        /// size elements.
        /// </summary>
        private static void HeapifyMin(Span<double> set, int size, int index)
        {
            int smallest = index;
            int left = 2 * index + 1;
            int right = 2 * index + 2;

            if (left < size && set[left] < set[smallest])
                smallest = left;

            if (right < size && set[right] < set[smallest])
                smallest = right;

            if (smallest != index)
            {
                double temp = set[index];
                set[index] = set[smallest];
                set[smallest] = temp;

                HeapifyMin(set, size, smallest);
            }
        }
        /// <summary>
        /// Max-heap sort, the mirror of SortMin, leaving the span in ascending order.
        /// </summary>
        private static Span<double> SortMax(Span<double> set)
        {
            int n = set.Length;
            for (int i = n / 2 - 1; i >= 0; i--)
                HeapifyMax(set, n, i);

            for (int i = n - 1; i >= 0; i--)
            {
                double temp = set[0];
                set[0] = set[i];
                set[i] = temp;

                HeapifyMax(set, i, 0);
            }
            return set;
        }
        private static void HeapifyMax(Span<double> set, int size, int index)
        {
            int largest = index;
            int left = 2 * index + 1;
            int right = 2 * index + 2;

            if (left < size && set[left] > set[largest])
                largest = left;

            if (right < size && set[right] > set[largest])
                largest = right;

            if (largest != index)
            {
                double temp = set[index];
                set[index] = set[largest];
                set[largest] = temp;

                HeapifyMax(set, size, largest);
            }
        }
        private static Span<double> GetUnderSet(Span<double> oldUnderSet, double val, int warn)
        {
            switch (warn)
            {
                case 0:
                    return GetEqualUnderSet(oldUnderSet, val);
                case 1:
                    return GetOverUnderSet(oldUnderSet, val);
                default:
                    return GetLowerUnderSEt(oldUnderSet, val);
            }
        }
        /// <summary>
        /// Keeps everything up to and including the first value below val; on descending data that
        /// is all values at or above val plus one more. With no such value the set comes back
        /// unchanged, and an empty set stays empty.
        /// </summary>
        private static Span<double> GetLowerUnderSEt(Span<double> oldUnderSet, double val)
        {
            for (int i = 0; i < oldUnderSet.Length; i++)
            {
                if (oldUnderSet[i] < val)
                {
                    return oldUnderSet.Slice(0, i + 1);
                }
            }
            return oldUnderSet;
        }
        /// <summary>
        /// Same cut at the first value above val, which on ascending data keeps the values at or
        /// below val plus one more.
        /// </summary>
        private static Span<double> GetOverUnderSet(Span<double> oldUnderSet, double val)
        {
            for (int i = 0; i < oldUnderSet.Length; i++)
            {
                if (oldUnderSet[i] > val)
                {
                    return oldUnderSet.Slice(0, i + 1);
                }
            }
            return oldUnderSet;
        }
        /// <summary>
        /// Cuts at the first value exactly equal to val, using an exact double comparison.
        /// </summary>
        private static Span<double> GetEqualUnderSet(Span<double> oldUnderSet, double val)
        {
            for (int i = 0; i < oldUnderSet.Length; i++)
            {
                if (oldUnderSet[i] == val)
                {
                    return oldUnderSet.Slice(0, i + 1);
                }
            }
            return oldUnderSet;
        }
    }
}
