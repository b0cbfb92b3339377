/*
 * Checks the game's own library types directly, without a script: the timer's ticking and overrun,
 * the media player's states and play position, the animation player's interpolation and looping,
 * and the visualizer parameter lookup. Frame turns a length in milliseconds into a GameTime for
 * the Tick and Update calls. NewGame prepares a game with a graphics device and a content root so
 * the audio and model tests can load their assets. Those two tests dispose their game when they
 * finish.
 */
using System;
using System.IO;
using Abi_2_Library.Graphics;
using Abi_2_Library.Media;
using Abi_2_Library.Utility;
using Abi_2_Library.Visualizer;
using Hound.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Abi_2.Tests
{
    /// <summary>
    /// The rules of the game's own library that the jobs rest on.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// Every span of the GameTime gets the same value, so whichever one Tick or Update reads,
        /// Frame(60) moves it forward by 60 ms.
        /// </summary>
        static GameTime Frame(double ms)
        {
            TimeSpan t = TimeSpan.FromMilliseconds(ms);
            return new GameTime(t, t, t, t);
        }

        /// <summary>
        /// Clears the shared StandIn state so one test's game cannot carry into the next, and sends
        /// its printing to TextWriter.Null; the device is created by hand because the game is never
        /// run.
        /// </summary>
        static Game NewGame()
        {
            StandIn.Reset();
            StandIn.Output = TextWriter.Null;
            Game game = new Game();
            ((IGraphicsDeviceManager)new GraphicsDeviceManager(game)).CreateDevice();
            game.Content.RootDirectory = "Content";
            return game;
        }

        [Fact]
        public void TimerTicksAtItsEndAndCarriesTheOverrun()
        {
            Timer timer = new Timer(100);
            // Until Start is called, Tick reports nothing even though 60 ms pass.
            Assert.False(timer.Tick(Frame(60)));
            timer.Start();
            Assert.False(timer.Tick(Frame(60)));
            // The frames add up to 60 + 60 = 120 ms, which passes the 100 ms end: NowTime stops at
            // 100 and the extra 20 goes to OverEndTime.
            Assert.True(timer.Tick(Frame(60)));
            Assert.True(timer.CheckTicked());
            Assert.Equal(100f, timer.NowTime);
            Assert.Equal(20f, timer.OverEndTime);

            // The 20 ms overrun becomes the start of the next round, so the next 60 ms frame only
            // reaches 80 and does not tick.
            timer.ResetOver();
            Assert.Equal(20f, timer.NowTime);
            Assert.True(timer.CheckEnable());
            Assert.False(timer.Tick(Frame(60)));

            // Stop only halts Tick; the timer stays enabled until Clear.
            timer.Stop();
            Assert.False(timer.Tick(Frame(60)));
            Assert.True(timer.CheckEnable());

            // After Clear the timer is disabled and its time is back to zero.
            timer.Clear();
            Assert.False(timer.CheckEnable());
            Assert.Equal(0f, timer.NowTime);
        }

        [Fact]
        public void MediaPlayerPlaysPausesAndStopsAtTheSongsEnd()
        {
            using (Game game = NewGame())
            {
                // Song01 is looked up among the songs of the Common bank set that is added here.
                AudioManager audio = new AudioManager(game, "Content/Audio/musics.xgs");
                audio.AddBankSet("Common");
                MediaPlayer player = new MediaPlayer(game, audio);
                ISong song;
                Assert.True(player.FindSongs(FindTargetType.Default).TryGetValue("Song01", out song));

                player.Load(song);
                player.Play();
                Assert.Equal(MediaState.Playing, player.State);
                // One 1000 ms update while playing moves the position to 1000; the update after
                // Pause leaves it at 1000.
                player.Update(Frame(1000));
                player.Pause();
                player.Update(Frame(1000));
                Assert.Equal(MediaState.Paused, player.State);
                Assert.Equal(1000, player.PlayPosition.TotalMilliseconds);

                player.Resume();
                player.SetVolume(3, 0.25f);
                Assert.Equal(0.25f, player.GetVolume(3));
                // Starting from 1000 ms, an update as long as the whole song runs past the end:
                // the position stops at Duration and the state becomes Stopped.
                player.Update(Frame(song.Duration.TotalMilliseconds));
                Assert.Equal(MediaState.Stopped, player.State);
                Assert.Equal(song.Duration, player.PlayPosition);

                // A stop asked for while playing completes on the next update, as a cue's does.
                player.Play();
                player.Stop();
                Assert.Equal(MediaState.Playing, player.State);
                // Until this update the state still reads Playing; after it the state is Stopped
                // and the position is back to zero.
                player.Update(Frame(16));
                Assert.Equal(MediaState.Stopped, player.State);
                Assert.Equal(TimeSpan.Zero, player.PlayPosition);
            }
        }

        [Fact]
        public void AnimationPlayerInterpolatesAndLoopsTheClip()
        {
            using (Game game = NewGame())
            {
                Model model = game.Content.Load<Model>("Effect/plate");
                // The clip comes from the Tag of a separately loaded model whose data is
                // AnimationData, while the bones come from the plate model itself.
                AnimationClip clip = (game.Content.Load<Model>("Effect/plate_Anime").Tag as AnimationData).AnimationClips["plate"];
                AnimationPlayer player = new AnimationPlayer(model);
                Matrix[] bones = new Matrix[model.Bones.Count];

                TimeSpan time = TimeSpan.FromMilliseconds(125);
                player.Update(clip, ref time, bones);
                Assert.Equal(0.85f, bones[1].M11, 3);

                // Without looping, 900 ms is past the clip's end, so the pose holds the clip's
                // last value, 1.
                time = TimeSpan.FromMilliseconds(900);
                player.Update(clip, ref time, bones);
                Assert.Equal(1f, bones[1].M11, 3);

                player.IsLoop = true;
                // With looping, the clip is 500 ms long, since 625 wraps back to 625 − 500 = 125.
                // The time passed by ref is rewritten to 125, and the pose matches the one shown
                // at 125 ms.
                time = TimeSpan.FromMilliseconds(625);
                player.Update(clip, ref time, bones);
                Assert.Equal(125, time.TotalMilliseconds, 3);
                Assert.Equal(0.85f, bones[1].M11, 3);
            }
        }

        [Fact]
        public void VisualizerParamLooksUpByGroupAndArgument()
        {
            VisualizerParam param = new VisualizerParam();
            param.Params.Add(new VisualizerParamRecord { group = "def", argument = "scale", float_value = 2f });
            param.Params.Add(new VisualizerParamRecord { group = "gear", argument = "scale", float_value = 3f, int_value = 4, bool_value = true });

            // A lookup needs both group and argument to match. If either is missing, the bool
            // getter gives false and the float getter gives 0.
            Assert.Equal(2f, param.GetFloatParam("def", "scale"));
            Assert.Equal(3f, param.GetFloatParam("gear", "scale"));
            Assert.Equal(4, param.GetIntParam("gear", "scale"));
            Assert.True(param.GetBoolParam("gear", "scale"));
            Assert.False(param.GetBoolParam("def", "missing"));
            Assert.Equal(0f, param.GetFloatParam("amber", "scale"));
        }
    }
}
