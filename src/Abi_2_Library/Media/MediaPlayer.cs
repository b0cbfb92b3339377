using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Hound.Audio;

namespace Abi_2_Library.Media
{
    /// <summary>
    /// The game's media player: plays a song of the song list as its track cues through the Hound audio
    /// manager, keeps its position, state and track volumes.
    /// </summary>
    public class MediaPlayer : GameComponent
    {
        /// <summary>Content asset of the song list (see SongList).</summary>
        public const string SongListAsset = "Audio/SongList";

        /// <summary>The bank set the track cues are played from.</summary>
        public const string BankSet = "Common";

        public const int TrackCount = 5;

        readonly AudioManager audioManager;
        readonly float[] volumes = new float[TrackCount];
        // The playing song's cue of each track (null where the song has no such track).
        readonly Cue[] cues = new Cue[TrackCount];
        TimeSpan position;
        // Set by Stop while a song plays: as with a cue, the stop completes on the next update.
        bool stopping;

        public MediaPlayer(Game game, AudioManager audioManager)
            : base(game)
        {
            this.audioManager = audioManager;
            State = MediaState.Stopped;
            ResetVolumes();
        }

        public MediaState State { get; private set; }

        /// <summary>Time played of the active song; it advances with game time while playing.</summary>
        public TimeSpan PlayPosition { get { return position; } }

        public ISong ActiveSong { get; private set; }

        /// <summary>True when the last Play had no song to play or its cues could not start.</summary>
        public bool IsError { get; private set; }

        public SongCollection FindSongs(FindTargetType target)
        {
            SongList list = Game.Content.Load<SongList>(SongListAsset);
            IEnumerable<ISong> songs = list.Songs;
            if (target == FindTargetType.Alphabet)
                songs = list.Songs.OrderBy(s => s.Name, StringComparer.Ordinal);
            return new SongCollection(songs);
        }

        /// <summary>Makes the song the active one, stopped at its start with every track at full volume.</summary>
        public void Load(ISong song)
        {
            Stop();
            ActiveSong = song;
            IsError = false;
            ResetVolumes();
        }

        /// <summary>Plays the active song from its start.</summary>
        public void Play()
        {
            Stop();
            if (ActiveSong == null)
            {
                IsError = true;
                return;
            }
            try
            {
                List<string> tracks = Tracks();
                for (int i = 0; i < TrackCount && i < tracks.Count; i++)
                {
                    if (string.IsNullOrEmpty(tracks[i]))
                        continue;
                    cues[i] = audioManager.GetCue(BankSet, tracks[i]);
                    cues[i].SetVariable("Volume", volumes[i]);
                    cues[i].Play();
                }
            }
            catch (Exception)
            {
                IsError = true;
                StopCues();
                return;
            }
            IsError = false;
            State = MediaState.Playing;
            stopping = false;
        }

        public void Pause()
        {
            if (State != MediaState.Playing)
                return;
            foreach (Cue cue in cues)
                if (cue != null)
                    cue.Pause();
            State = MediaState.Paused;
        }

        public void Resume()
        {
            if (State != MediaState.Paused)
                return;
            foreach (Cue cue in cues)
                if (cue != null)
                    cue.Resume();
            State = MediaState.Playing;
        }

        /// <summary>Stops the song and puts the position back to its start; State turns Stopped on the next update.</summary>
        public void Stop()
        {
            StopCues();
            stopping = State != MediaState.Stopped;
            position = TimeSpan.Zero;
        }

        /// <summary>Sets the volume (0 to 1, the cue's "Volume" variable) of a track: 0 = main part, 1-4 = instrument tracks.</summary>
        public void SetVolume(int track, float volume)
        {
            if (track < 0 || track >= TrackCount)
                throw new ArgumentOutOfRangeException("track");
            volumes[track] = MathHelper.Clamp(volume, 0f, 1f);
            if (cues[track] != null)
                cues[track].SetVariable("Volume", volumes[track]);
        }

        public float GetVolume(int track)
        {
            return volumes[track];
        }

        /// <summary>Fills the data with what plays now. The songs' audio is a blank placeholder, so it is silence.</summary>
        public void GetVisualizationData(VisualizationData data)
        {
            Array.Clear(data.frequencies, 0, data.frequencies.Length);
            Array.Clear(data.samples, 0, data.samples.Length);
        }

        public override void Update(GameTime gameTime)
        {
            if (stopping)
            {
                stopping = false;
                State = MediaState.Stopped;
            }
            else if (State == MediaState.Playing)
            {
                position += gameTime.ElapsedGameTime;
                if (position >= ActiveSong.Duration)
                {
                    // At the song's end the cues stop; the position stays at the end until the next Play.
                    StopCues();
                    State = MediaState.Stopped;
                    position = ActiveSong.Duration;
                }
            }
            base.Update(gameTime);
        }

        List<string> Tracks()
        {
            SongInfo info = ActiveSong as SongInfo;
            return info == null ? new List<string>() : info.Tracks;
        }

        void StopCues()
        {
            for (int i = 0; i < cues.Length; i++)
            {
                if (cues[i] == null)
                    continue;
                if (!cues[i].IsStopped)
                    cues[i].Stop(AudioStopOptions.Immediate);
                cues[i].Dispose();
                cues[i] = null;
            }
        }

        void ResetVolumes()
        {
            for (int i = 0; i < volumes.Length; i++)
                volumes[i] = 1f;
        }
    }
}
