using System.Collections.ObjectModel;

namespace Abi_2_Library.Media
{
    /// <summary>
    /// The spectrum and waveform of what the media player plays (the game's own, shaped like XNA's
    /// VisualizationData).
    /// </summary>
    public class VisualizationData
    {
        public const int Size = 256;

        internal readonly float[] frequencies = new float[Size];
        internal readonly float[] samples = new float[Size];

        public VisualizationData()
        {
            Frequencies = new ReadOnlyCollection<float>(frequencies);
            Samples = new ReadOnlyCollection<float>(samples);
        }

        /// <summary>Power per frequency band, 0 to 1.</summary>
        public ReadOnlyCollection<float> Frequencies { get; private set; }

        /// <summary>Waveform samples, -1 to 1.</summary>
        public ReadOnlyCollection<float> Samples { get; private set; }
    }
}
