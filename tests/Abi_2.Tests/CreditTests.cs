using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Abi_2.PlayGame;
using Abi_2_Library.Media;
using Hound.Scene;
using Xunit;

namespace Abi_2.Tests
{
    public class CreditTests
    {
        // Full version: press start, answer the sign-in box, A on Arcade, wait for the stage select.
        const string ToArcadeStageSelect = "wait 60\n1 Start\nwait 30\nbox 0\nwait 60\n1 A\nwait 200\n";

        // Arcade opens the tenth stage only after ranks won on nine others (at least seven songs
        // played), so there is no short way to its result: the first mark does what the tenth
        // stage's result does on A with a rank above D (ResultScene: StageNo 9 -> CreditScene).
        // The credits wait 7 s, then the song plays; FadeStartTime (31 s) comes before the song's
        // end (34 s): the second mark is 9.6 s into the song, the third 33 s into it.
        [Fact]
        public void CreditsPlayTheCreditSongWithTheInstrumentsSilentThenOpenTheRankingEntry()
        {
            int marks = 0;
            string activeStage = null, song = null;
            MediaState during = MediaState.Stopped, after = MediaState.Playing;
            float[] volumes = new float[5];
            string output = GameRunner.Run(ToArcadeStageSelect + "# mark\nwait 1000\nscreen\n# mark\nwait 1400\n# mark\nwait 120\nscreen\n",
                fullVersion: true, setup: game => StandIn.Input = new MarkedInput(StandIn.Input, () =>
                {
                    GameInfoService info = (GameInfoService)game.Services.GetService(typeof(GameInfoService));
                    MediaPlayer player = (MediaPlayer)game.Services.GetService(typeof(MediaPlayer));
                    marks++;
                    if (marks == 1)
                    {
                        Assert.Equal(GameMode.Arcade, info.GameMode);
                        info.StageNo = 9;
                        info.TotalScore = 12345;
                        SceneManager scenes = game.Components.OfType<SceneManager>().Single();
                        scenes.ChangeScene(new Abi_2.Credit.CreditScene(scenes));
                    }
                    else if (marks == 2)
                    {
                        activeStage = info.ActiveStage;
                        during = player.State;
                        song = player.ActiveSong.Name;
                        for (int i = 0; i < volumes.Length; i++)
                            volumes[i] = player.GetVolume(i);
                    }
                    else
                    {
                        after = player.State;
                    }
                }));

            Assert.Equal(3, marks);
            int credit = output.IndexOf("scene: CreditScene", StringComparison.Ordinal);
            int ranking = output.IndexOf("scene: RankingScene", StringComparison.Ordinal);
            Assert.True(credit > 0 && ranking > credit);
            Assert.Equal("Credit/CreditStage", activeStage);
            Assert.Equal(MediaState.Playing, during);
            Assert.Equal("SongCredit", song);
            Assert.Equal(new float[] { 1, 0, 0, 0, 0 }, volumes);
            string credits = output.Substring(credit, ranking - credit);
            Assert.Contains("audio: SongCredit_Main", credits);
            Assert.Contains("audio: SongCredit_Track4", credits);
            Assert.Contains("draw Visualizer/Laser/", credits);
            Assert.DoesNotContain("sprite image/interface", credits);
            // Stopped before the song's own end: the credits ended at FadeStartTime.
            Assert.Equal(MediaState.Stopped, after);
            Assert.Contains("audio: stop SongCredit_Main", credits);
            Assert.Contains("text \"12345\"", output.Substring(ranking));
        }
    }
}
