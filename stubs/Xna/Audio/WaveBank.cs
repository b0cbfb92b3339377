// Stand-in for XNA 3.1 WaveBank: holds no waves; the bank file need not exist.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
            if (audioEngine == null)
                throw new ArgumentNullException("audioEngine");
        }

        public void Dispose()
        {
        }
    }
}
