using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Abi_2.PlayGame;
using Xunit;

namespace Abi_2.Tests
{
    public class SinglePlayTests
    {
        // Press start, answer the sign-in box, A on Arcade: the stage select, first stage, Normal.
        const string ToStageSelect = "wait 60\n1 Start\nwait 30\nbox 0\nwait 60\n1 A\nwait 150\n";

        // On the first stage (Normal) the right cursor goes onto the first block (four red panels)
        // and RT held catches it; the other three join; let go, the group flies down the tube
        // onto the red score panel of its quarter. Later the cursor goes onto the fifth block
        // (blue, blue, green over blue, blue, green: two 2x2 squares) and the same scores it on
        // the blue panel: a 2-chain. The mark is taken while RT still holds the second group.
        const string PlayTwoGroups =
            "1 A\nwait 700\n1 RS:-1,0.25 x58\n1 RT x10\n" +
            "wait 845\n1 RS:1,0.33 x9\n1 RT x9\n# mark\n1 RT\n";

        [Fact]
        public void TrialStagePlayedToItsResultScoresGroupsChainsAndRank()
        {
            float left = -1, right = -1;
            GameInfoService info = null;
            string output = GameRunner.Run(ToStageSelect + PlayTwoGroups + "wait 1330\n1 A\nwait 60\nscreen\n",
                setup: game => StandIn.Input = new MarkedInput(StandIn.Input, () => GamePad.GetVibration(PlayerIndex.One, out left, out right)),
                inspect: game => info = (GameInfoService)game.Services.GetService(typeof(GameInfoService)));

            Assert.Equal(new[] { "TitleScene", "StageSelectScene", "PlayGameScene", "ResultScene" }, Scenes(output));
            Assert.Contains("audio: watch_01\n", output);
            Assert.Contains("audio: Song01_Track4\n", output);
            Assert.Contains("audio: SE_35_Touch2\n", output);
            // Held with its 2x2 square: the right stick's motor runs at the square's level.
            Assert.Equal(0f, left);
            Assert.Equal(0.6f, right);

            // Red square on a red panel: 800 x 3 = 2400; the 2-chain: (2400 + 750) x 2 = 6300.
            // Bonuses: one 2-chain (500), MaxSS 2 (600). 9800 is a B on the first stage, Normal.
            string screen = LastScreen(output);
            Assert.Contains("text \"8700\" 560,160", screen);
            Assert.Contains("text \"500\" 560,212", screen);
            Assert.Contains("text \"600\" 560,368", screen);
            Assert.Contains("text \"9800\" 560,524", screen);
            // The trial's result menu (quit included).
            Assert.Contains("text \"Quit to Title\"", screen);
            Assert.Equal(9800, info.TotalScore);
            Assert.Equal(StageRankType.B, info.StageRank[0]);
            Assert.Equal(GameDifficultyType.Normal, info.Difficulty);
        }

        // Hard: no track has power, and the silence limit of the first stage is 18 s - 4 s.
        [Fact]
        public void PauseResumesAndSilentTracksEndTheStageInTheGameOverMenu()
        {
            string output = GameRunner.Run(ToStageSelect + "1 DPadDown\nwait 5\n1 A\nwait 600\n" +
                // Start pauses; B closes the menu only after the one-second lock.
                "1 Start\nwait 90\nscreen\n1 B\nwait 90\n" +
                "wait 1450\nscreen\n1 B\nwait 90\nscreen\n1 A\nwait 500\n");

            // Each part: a screen and what came after it.
            string[] screens = output.Split("screen:\n");
            Assert.Contains("text \"Resume\"", screens[1]);
            Assert.Contains("audio: SE_01_Cancel\n", screens[1]);
            // The game-over music, then the game-over menu, which B does not close; Retry plays
            // the stage again.
            Assert.Contains("audio: bgm_01\n", screens[1]);
            Assert.Contains("sprite gameui/gameover", screens[2]);
            Assert.Contains("text \"Game Over\"", screens[2]);
            Assert.Contains("text \"Game Over\"", screens[3]);
            Assert.DoesNotContain("scene: ResultScene", output);
            Assert.Contains("audio: Song01_Main\n", screens[3]);
            Assert.Equal(new[] { "TitleScene", "StageSelectScene", "PlayGameScene" }, Scenes(output));
        }

        // Full version, Arcade, first stage on Easy, nothing caught: the stage's rank is D, but a
        // C won before is kept, so A on the result opens the result menu, not the game-over
        // scene. "New" opens the stage select again, which opens stages 4-6 only when the ranks
        // of stages 1-3 give 11 points (S 10, A 7, B 5, C 3, D 1): C, A, none give 10; C, A, D
        // give 11 (set at the second mark, then a stage started and left through the pause
        // menu's "New").
        [Fact]
        public void FullVersionKeepsTheBestRankAndOpensStagesAtElevenRankPoints()
        {
            string storage = GameRunner.NewStorage();
            int marks = 0;
            bool[] openAt10 = null;
            GameInfoService info = null;
            string output = GameRunner.Run(ToStageSelect + "1 DPadUp\nwait 5\n1 A\nwait 600\n# mark\n" +
                "wait 2200\n1 A\nwait 60\nscreen\n1 DPadDown\nwait 10\n1 A\nwait 200\n# mark\n" +
                "1 A\nwait 200\n1 Start\nwait 90\n1 DPadDown\nwait 10\n1 DPadDown\nwait 10\n1 A\nwait 200\nscreen\n",
                fullVersion: true, storage: storage,
                setup: game => StandIn.Input = new MarkedInput(StandIn.Input, () =>
                {
                    GameInfoService gameInfo = (GameInfoService)game.Services.GetService(typeof(GameInfoService));
                    if (++marks == 1)
                    {
                        gameInfo.StageRank[0] = StageRankType.C;
                        gameInfo.StageRank[1] = StageRankType.A;
                    }
                    else
                    {
                        openAt10 = (bool[])gameInfo.OpenStage.Clone();
                        gameInfo.StageRank[2] = StageRankType.D;
                    }
                }),
                inspect: game => info = (GameInfoService)game.Services.GetService(typeof(GameInfoService)));

            Assert.Equal(2, marks);
            Assert.Equal(new[] { "TitleScene", "StageSelectScene", "PlayGameScene", "ResultScene", "StageSelectScene",
                "PlayGameScene", "StageSelectScene" }, Scenes(output));
            string[] screens = output.Split("screen:\n");
            Assert.Contains("text \"Stage Select\"", screens[1]);
            Assert.DoesNotContain("text \"Quit to Title\"", screens[1]);
            Assert.Equal(StageRankType.C, info.StageRank[0]);

            Assert.Equal(new[] { true, true, true, false, false, false, false, false, false, false }, openAt10);
            Assert.Equal(new[] { true, true, true, true, true, true, false, false, false, false }, info.OpenStage);
            string screen = screens[2];
            Assert.Contains("text \"Stage 4\"", screen);
            Assert.Contains("text \"Stage 5\"", screen);
            Assert.Contains("text \"Stage 6\"", screen);
            // The game saves on a worker thread.
            string file = Path.Combine(storage, "Musicus2", "Musicus2.sav");
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!(File.Exists(file) && File.ReadAllText(file).Split("<boolean>true</boolean>").Length - 1 == 6) && DateTime.Now < end)
                Thread.Sleep(10);
            Assert.Equal(6, File.ReadAllText(file).Split("<boolean>true</boolean>").Length - 1);
        }

        static string[] Scenes(string output)
        {
            return output.Split('\n').Where(l => l.StartsWith("scene: ")).Select(l => l.Substring(7)).ToArray();
        }

        static string LastScreen(string output)
        {
            return output.Substring(output.LastIndexOf("screen:\n", StringComparison.Ordinal));
        }
    }
}
