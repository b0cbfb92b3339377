// Stand-in for XNA 3.1 SoundBank: any cue name gives a silent cue; the bank file need not exist.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
            if (audioEngine == null)
                throw new ArgumentNullException("audioEngine");
        }

        public Cue GetCue(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            return new Cue(name);
        }

        public void PlayCue(string name)
        {
            GetCue(name).Play();
        }

        public void Dispose()
        {
        }
    }
}
