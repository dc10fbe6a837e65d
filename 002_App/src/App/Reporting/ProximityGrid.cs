/*
 * Groups integer indices into buckets keyed by hashed 3D cell coordinates and streams each
 * distinct unordered pair formed between a separately listed index and a bucket member. PairKey
 * gives both orders of a pair one key, so pairs repeated across buckets are dropped.
 */
using System;
using System.Collections.Generic;

namespace App.Reporting;

public sealed class ProximityGrid
{
    private readonly double _cellSize;
    private readonly double _searchRadius;
    private const long PathLengthTolerance = 4096L;
    private readonly Dictionary<long, List<int>> _grid;
    private readonly List<int> _largeIndices;

    public int BucketCount => _grid.Count;
    public int IndexCount => _largeIndices.Count;

    private static long Hash(int gx, int gy, int gz)
    {
        // Each coordinate is cast to uint before multiplying, so -1 becomes 4294967295 instead of
        // giving a negative product.
        return (uint)gx * 73856093L ^ (uint)gy * 19349663L ^ (uint)gz * 83492791L;
    }

    public IEnumerable<(int small, int large, double dist)> EnumeratePairs()
    {
        var seen = new HashSet<long>();
        foreach (var bucket in _grid.Values)
        {
            foreach (var li in _largeIndices)
            {
                foreach (var si in bucket)
                {
                    if (si == li)
                    {
                        continue;
                    }

                    var key = PairKey(li, si);
                    if (!seen.Add(key))
                    {
                        continue;
                    }

                    yield return (Math.Min(li, si), Math.Max(li, si), 0);
                }
            }
        }
    }

    private static long PairKey(int a, int b)
    {
        var lo = Math.Min(a, b);
        var hi = Math.Max(a, b);
        // The smaller index fills the high 32 bits, and the uint cast keeps a negative hi from
        // sign-extending over them; PairKey(3, 7) and PairKey(7, 3) both give (3 << 32) | 7.
        return ((long)lo << 32) | (uint)hi;
    }
}
