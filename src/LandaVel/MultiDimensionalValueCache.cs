/*
 * Keeps a flat array of values sampled over a grid of any number of dimensions and rebuilds it
 * lazily on first read after it is cleared. Dimension sizes are set one index at a time, and any
 * size change drops the cached array. A refill allocates one slot per grid cell and walks the grid
 * recursively from the highest dimension down. Each run along dimension 0 is handed to a
 * line-segment delegate that samples the value delegate at normalized coordinates. The array is
 * laid out with dimension 0 varying fastest, the same layout `GetElementIndex` uses to find an
 * element.
 */
using System;
using UnityEngine;

namespace LandaVel
{
    public class MultiDimensionalValueCache<T>
    {
        public delegate void DCacheFilledDelegate();
        private T[] _CachedData;
        public MultiDimensionalValueCache()
        {
            // Placeholder until the owner assigns a real sampler: it logs an error and yields
            // default(T) for every coordinate.
            GetValueDelegate = delegate
            {
                Debug.LogError("Delegate method must be overriden");
                return default(T);
            };
            // Default span filler. It writes numValues samples into values starting at startIndex,
            // stepping from the start coordinate toward the end one by 1/numValues, so the end
            // point itself is never sampled; for numValues 4 the lerp factors are 0, 0.25, 0.5 and
            // 0.75.
            GetValueLineSegmentNoPostProcessDelegate = delegate(T[] values, int startIndex, int numValues, float[] startCoordiante, float[] endCoordiante)
            {
                float[] interpolatedCoordinates = new float[startCoordiante.Length];
                float lerpStepSize = 1f / numValues;
                int index = startIndex;
                for (int step = 0; step < numValues; step++)
                {
                    float lerp = step * lerpStepSize;
                    for (int d = 0; d < interpolatedCoordinates.Length; d++)
                    {
                        interpolatedCoordinates[d] = Mathf.Lerp(startCoordiante[d], endCoordiante[d], lerp);
                    }
                    values[index] = GetValueDelegate(interpolatedCoordinates);
                    ++index;
                }
            };
        }

        /// <summary>
        /// A null backing array means the cache is stale, so the first read after
        /// `InvalidateCachedData` or a size change recomputes every element before returning.
        /// </summary>
        public T[] CachedData
        {
            get
            {
                if (_CachedData == null)
                {
                    RefreshCacheData();
                }
                return _CachedData;
            }
        }

        /// <summary>
        /// Product of all dimension sizes: the default {1} gives 1, {4,3} gives 12, and any
        /// dimension of size 0 makes it 0.
        /// </summary>
        int NumElements
        {
            get
            {
                int e = 1;
                if (Dimensions == null)
                    return 0;
                foreach (int dim in Dimensions)
                    e *= dim;
                return e;
            }
        }
        /// <summary>
        /// Converts a normalized segment into flat element indices. Each step scales the
        /// interpolated coordinate by that dimension's size, truncates it and clamps it into range.
        /// For start {0}, end {1}, steps 4 and size 8, the lerp factors 0, 0.25, 0.5 and 0.75 give
        /// indices 0, 2, 4 and 6.
        /// </summary>
        public int[] GetElementIndexMapLineSegment(float[] start, float[] end, int steps)
        {
            int[] indices = new int[start.Length];
            int[] ret = new int[steps];
            float lerpStepSize = 1f / steps;
            float lerp = 0f;
            for (int iStep = 0; iStep < steps; iStep++)
            {
                for (int i = 0; i < indices.Length; i++)
                    indices[i] = Mathf.Clamp((int)(Mathf.Lerp(start[i], end[i], lerp) * GetDimensionSize(i)), 0, Math.Max(GetDimensionSize(i) - 1, 0));
                ret[iStep] = GetElementIndex(indices);
                lerp += lerpStepSize;
            }

            return ret;
        }
        /// <summary>
        /// Index with dimension 0 varying fastest: for sizes {4,3} and coordinates {2,1} it is 2 +
        /// 1*4 = 6. Extra coordinates beyond the known dimensions are ignored, and the result is
        /// clamped to [0, NumElements-1].
        /// </summary>
        public int GetElementIndex(int[] dimensionCoordinates)
        {
            int computed = 0;
            int partialOffset = 1;
            if (Dimensions == null)
                return 0;
            for (int i = 0; i < Mathf.Min(dimensionCoordinates.Length, Dimensions.Length); i++)
            {
                computed += partialOffset * dimensionCoordinates[i];
                partialOffset *= GetDimensionSize(i);
            }
            return Mathf.Clamp(computed, 0, NumElements - 1);
        }

        public delegate void DGetValueLineSegmentDelegate(T[] values, int startIndex, int numValues, float[] startCoordiante, float[] endCoordiante);


        private int[] _Dimensions;
        /// <summary>
        /// Lazily becomes {1}, so callers going through this property never see null.
        /// </summary>
        public int[] Dimensions
        {
            get
            {
                if (_Dimensions == null)
                {
                    _Dimensions = new int[1] { 1 };
                }
                return _Dimensions;
            }
        }

        /// <summary>
        /// Reads the backing field directly, so it returns 0 both before `Dimensions` has been
        /// touched and for an index past the last dimension.
        /// </summary>
        public int GetDimensionSize(int dimensionIndex)
        {
            if (_Dimensions == null)
                return 0;
            if (dimensionIndex < _Dimensions.Length)
                return _Dimensions[dimensionIndex];
            return 0;
        }

        /// <summary>
        /// Acts only on an actual change. The array grows to hold the new index, leaving any
        /// skipped slots at 0, and the cache is dropped: calling SetDimensionSize(1, 3) on {8}
        /// gives {8,3}.
        /// </summary>
        public void SetDimensionSize(int dimension, int size)
        {
            if (GetDimensionSize(dimension) != size)
            {
                if (Dimensions.Length <= dimension)
                    Array.Resize(ref _Dimensions, dimension + 1);
                // Goes through the property so a still-null backing array is first created as {1}.
                Dimensions[dimension] = size;
                InvalidateCachedData();
            }
        }

        public void InvalidateCachedData()
        {
            _CachedData = null;
        }

        /// Copies a span of the internally cached data into the given array.
        /// The length of the span is the size of dimension 0.
        public void FillSpanFromDimension0(ref T[] arrayToFill, int currentIndexInArrayToFill, int[] dimensionCoordinates)
        {
            // Start of the run for these coordinates; the caller leaves coordinate 0 at 0 so the
            // copy starts at the beginning of a row.
            int elementIndexRangeStart = GetElementIndex(dimensionCoordinates);

            int length = GetDimensionSize(0);
            // Reading `CachedData` here refills the whole cache if it is stale, so the first row
            // copied pays for computing every row.
            if (length > 0)
                Array.Copy(CachedData, elementIndexRangeStart, arrayToFill, currentIndexInArrayToFill, length);
        }

        void FillSpan(ref int currentIndex, int[] dimensionCoordinates)
        {
            // Grid coordinates are divided by their dimension size into [0,1). Setting the end's
            // dimension 0 to 1 makes the segment run across dimension 0 with the other axes held
            // fixed. For sizes {4,2} and coordinates {0,1}, the segment goes from {0,0.5} to
            // {1,0.5}.
            float[] ratioedDimensionCoordinates = new float[dimensionCoordinates.Length];
            for (var d = 0; d < ratioedDimensionCoordinates.Length; d++)
            {
                ratioedDimensionCoordinates[d] = (dimensionCoordinates[d] / (float)GetDimensionSize(d));
            }
            var to = (float[])ratioedDimensionCoordinates.Clone();
            to[0] = 1;
            GetValueLineSegmentNoPostProcessDelegate(CachedData, currentIndex, Dimensions[0], ratioedDimensionCoordinates, to);
            // Advances the shared write position by one full row so the next span lands right
            // after this one.
            currentIndex += Dimensions[0];
        }


        /// <summary>
        /// Iterates the highest dimension in the outer loop and recurses down to dimension 0. This
        /// produces spans in exactly the order of `GetElementIndex`'s layout. Coordinate 0 is never
        /// assigned here and stays 0.
        /// </summary>
        void FillDimension(ref int currentIndex, int currentDimensionIndex, int[] dimensionCoordinates)
        {
            if (dimensionCoordinates == null)
            {
                // One coordinate array is shared by the whole recursion; each level overwrites
                // only its own slot.
                dimensionCoordinates = new int[_Dimensions.Length];
            }
            if (currentDimensionIndex == 0)
            {
                FillSpan(ref currentIndex, dimensionCoordinates);
            }
            else
            {
                for (var d = 0; d < Dimensions[currentDimensionIndex]; d++)
                {
                    dimensionCoordinates[currentDimensionIndex] = d;
                    FillDimension(ref currentIndex, currentDimensionIndex - 1, dimensionCoordinates);
                }
            }
        }



        public delegate T DGetValueDelegate(float[] coordiantes);
        public DGetValueDelegate GetValueDelegate;
        public DGetValueLineSegmentDelegate GetValueLineSegmentNoPostProcessDelegate;
        /// <summary>
        /// Invoked after a full refill, so the handler sees every element and can rewrite the array
        /// in place.
        /// </summary>
        public DCacheFilledDelegate CacheFilledDelegate;

        void RefreshCacheData()
        {
            if (Dimensions == null)
                return;

            // Allocate

            if (_CachedData == null || _CachedData.Length != NumElements)
            {
                // Allocation must happen before filling. `FillSpan` reads `CachedData`, which
                // would start another refill if the backing array were still null.
                _CachedData = new T[NumElements];
            }

            // Fill

            if (_CachedData != null)
            {
                int index = 0;
                FillDimension(ref index, Dimensions.Length - 1, null);
                // The write position starts at 0 and, after the recursion, equals NumElements
                // because every span adds Dimensions[0].
                if (CacheFilledDelegate != null)
                    CacheFilledDelegate();
            }
        }
    }

}
