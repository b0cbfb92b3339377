// Stand-in for XNA 3.1 Cue: silent; prints "audio: NAME" on Play and "audio: stop NAME" on Stop,
// and plays until stopped. Variables are kept by name.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public class Cue : IDisposable
    {
        private readonly Dictionary<string, float> variables = new Dictionary<string, float>();
        private bool playing;
        private bool paused;
        private bool stopped;

        internal Cue(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool IsPlaying { get { return playing; } }

        public bool IsPaused { get { return paused; } }

        public bool IsStopped { get { return stopped; } }

        public void Play()
        {
            playing = true;
            paused = false;
            stopped = false;
            StandIn.WriteLine("audio: " + Name);
        }

        /// <summary>
        /// The options argument is ignored and every stop takes effect at once, whereas in XNA
        /// AsAuthored lets the cue stop as authored, such as with a release or fade.
        /// </summary>
        public void Stop(AudioStopOptions options)
        {
            if (!playing)
                return;
            playing = false;
            paused = false;
            stopped = true;
            StandIn.WriteLine("audio: stop " + Name);
        }

        public void Pause()
        {
            if (playing)
                paused = true;
        }

        public void Resume()
        {
            paused = false;
        }

        public void SetVariable(string name, float value)
        {
            variables[name] = value;
        }

        public float GetVariable(string name)
        {
            float value;
            variables.TryGetValue(name, out value);
            return value;
        }

        public void Dispose()
        {
        }
    }
}
