// Replacement for Hound.Audio.AudioManager: plays cues of named bank sets through the XNA audio engine.
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Hound.Audio
{
    public class AudioManager : GameComponent
    {
        readonly AudioEngine engine;
        readonly string folder;
        readonly Dictionary<string, SoundBank> soundBanks = new Dictionary<string, SoundBank>();
        readonly Dictionary<string, WaveBank> waveBanks = new Dictionary<string, WaveBank>();
        // Cues started with Play (music and the like), which Stop and AllStop end.
        readonly List<Cue> playing = new List<Cue>();

        public AudioManager(Game game, string settingsFile) : base(game)
        {
            engine = new AudioEngine(settingsFile);
            folder = Path.GetDirectoryName(settingsFile) ?? "";
        }

        /// <summary>Loads the wave bank and sound bank of this name, found next to the settings file.</summary>
        public void AddBankSet(string name)
        {
            if (soundBanks.ContainsKey(name))
                return;
            waveBanks[name] = new WaveBank(engine, Path.Combine(folder, name + ".xwb"));
            soundBanks[name] = new SoundBank(engine, Path.Combine(folder, name + ".xsb"));
        }

        SoundBank Bank(string bankSet)
        {
            if (!soundBanks.ContainsKey(bankSet))
                AddBankSet(bankSet);
            return soundBanks[bankSet];
        }

        public Cue GetCue(string bankSet, string name)
        {
            return Bank(bankSet).GetCue(name);
        }

        /// <summary>Plays a sound effect once.</summary>
        public void PlaySE(string bankSet, string name)
        {
            Bank(bankSet).GetCue(name).Play();
        }

        /// <summary>Plays a cue that Stop(name) or AllStop ends.</summary>
        public void Play(string bankSet, string name)
        {
            Cue cue = Bank(bankSet).GetCue(name);
            cue.Play();
            playing.Add(cue);
        }

        public void Stop(string name)
        {
            foreach (Cue cue in playing.ToArray())
            {
                if (cue.Name == name)
                {
                    playing.Remove(cue);
                    if (!cue.IsStopped)
                        cue.Stop(AudioStopOptions.Immediate);
                }
            }
        }

        public void AllStop()
        {
            Cue[] cues = playing.ToArray();
            playing.Clear();
            foreach (Cue cue in cues)
            {
                if (!cue.IsStopped)
                    cue.Stop(AudioStopOptions.Immediate);
            }
        }

        public override void Update(GameTime gameTime)
        {
            engine.Update();
            playing.RemoveAll(c => c.IsStopped);
            base.Update(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (SoundBank bank in soundBanks.Values)
                    bank.Dispose();
                foreach (WaveBank bank in waveBanks.Values)
                    bank.Dispose();
                soundBanks.Clear();
                waveBanks.Clear();
                engine.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
