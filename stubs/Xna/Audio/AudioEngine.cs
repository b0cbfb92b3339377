// Stand-in for XNA 3.1 AudioEngine: no sound device; the settings file need not exist.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public class AudioEngine : IDisposable
    {
        public AudioEngine(string settingsFile)
        {
            if (settingsFile == null)
                throw new ArgumentNullException("settingsFile");
        }

        public void Update()
        {
        }

        public void Dispose()
        {
        }
    }
}
