using System;
using System.Collections.Generic;

namespace Abi_2_Library.Visualizer
{
    /// <summary>
    /// Averages over the spectrum or waveform of the media player's visualization data.
    /// </summary>
    public static class VisualizationDataAnalyzer
    {
        public static float Average(IList<float> values)
        {
            return Average(values, 0, values.Count);
        }

        /// <summary>Mean of count values from start (clipped to the list); 0 when none.</summary>
        public static float Average(IList<float> values, int start, int count)
        {
            return Sum(values, start, count, false);
        }

        public static float AverageByAbs(IList<float> values)
        {
            return AverageByAbs(values, 0, values.Count);
        }

        /// <summary>Mean of the absolute values of count values from start (clipped to the list); 0 when none.</summary>
        public static float AverageByAbs(IList<float> values, int start, int count)
        {
            return Sum(values, start, count, true);
        }

        static float Sum(IList<float> values, int start, int count, bool abs)
        {
            int from = Math.Max(0, start);
            int to = Math.Min(values.Count, start + count);
            if (to <= from)
                return 0f;
            float sum = 0f;
            for (int i = from; i < to; i++)
                sum += abs ? Math.Abs(values[i]) : values[i];
            return sum / (to - from);
        }
    }
}
