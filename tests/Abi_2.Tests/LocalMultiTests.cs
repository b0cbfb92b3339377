using System.Linq;
using System.Text.RegularExpressions;
using Abi_2.Player;
using Abi_2.PlayGame;
using Microsoft.Xna.Framework;
using Xunit;

namespace Abi_2.Tests
{
    public class LocalMultiTests
    {
        // Press start, answer the sign-in box, then Multiplayer and Local Play: controller select.
        const string ToControllerSelect = "wait 60\n1 Start\nwait 30\nbox 0\nwait 60\n1 DPadDown\nwait 5\n1 A\nwait 60\n1 A\nwait 120\n";
        // The same from a title whose player is already signed in.
        const string AgainToControllerSelect = "1 Start\nwait 60\n1 DPadDown\nwait 5\n1 A\nwait 60\n1 A\nwait 120\n";

        static string[] Scenes(string output)
        {
            return output.Split('\n').Where(l => l.StartsWith("scene: ")).Select(l => l.Substring(7)).ToArray();
        }

        static string[] Screens(string output)
        {
            return output.Split("screen:\n").Skip(1).ToArray();
        }

        // Total height of one player's four track bars in the multi gauge (bars 10 px apart).
        static int Gauge(string screen, int firstX)
        {
            int total = 0;
            foreach (Match m in Regex.Matches(screen, @"^sprite Debug/WhiteTexture (\d+),\d+,8,(\d+)$", RegexOptions.Multiline))
            {
                int x = int.Parse(m.Groups[1].Value);
                if (x >= firstX && x < firstX + 40)
                    total += int.Parse(m.Groups[2].Value);
            }
            return total;
        }

        static int Counter(string screen, int x, int y)
        {
            Match m = Regex.Match(screen, "^text \"(\\d+)\" " + x + "," + y + "$", RegexOptions.Multiline);
            Assert.True(m.Success, "no counter at " + x + "," + y);
            return int.Parse(m.Groups[1].Value);
        }

        [Fact]
        public void TwoPadsPlayAStageToTheMultiResult()
        {
            PlayerInfo[] players = null;
            GameInfoService info = null;
            string output = GameRunner.Run(ToControllerSelect +
                "3 Start\nwait 180\n" +             // pad 3 joins as player two: stage select
                "1 DPadUp\nwait 10\n1 A\nwait 400\n" + // Easy, play
                "1 RT x600\nwait 50\nscreen\n" +    // player one holds a panel group until it scores
                "3 RT x800\nwait 100\nscreen\n" +   // then player two
                "3 Start\nwait 70\nscreen\n3 B\n" + // player two's pad pauses and resumes
                "wait 2000\nscreen\n", fullVersion: true, inspect: game =>
                {
                    players = ((PlayerManager)game.Services.GetService(typeof(PlayerManager))).PlayerInfo;
                    info = (GameInfoService)game.Services.GetService(typeof(GameInfoService));
                });

            Assert.Equal(new[] { "TitleScene", "ControllerSelectScene", "StageSelectScene", "PlayGameScene", "ResultScene" }, Scenes(output));
            Assert.Equal(PlayerIndex.One, players[0].Index);
            Assert.Equal(PlayerIndex.Three, players[1].Index);
            Assert.Equal(GameMode.Multi, info.GameMode);

            string[] screens = Screens(output);
            Assert.Equal(4, screens.Length);
            // The gauge shows each player's share: first player one's, then player two's.
            Assert.True(Gauge(screens[0], 104) > 100 && Gauge(screens[0], 1152) <= 1, screens[0]);
            Assert.True(Gauge(screens[1], 1152) > 100 && Gauge(screens[1], 104) <= 1, screens[1]);
            Assert.Contains("text \"Pause\"", screens[2]);

            // Two score columns, and two rank models; player two's better rank is the one kept.
            Assert.True(Counter(screens[3], 560, 160) > 0);
            Assert.True(Counter(screens[3], 860, 160) > 0);
            // The game's total gains the shown total of both players once.
            Assert.Equal(Counter(screens[3], 560, 524), info.TotalScore);
            Assert.Equal(2, Regex.Matches(screens[3], "^draw Effects/ResultEffect/", RegexOptions.Multiline).Count);
            Assert.Equal(StageRankType.B, info.StageRank[0]);
        }

        // Trial: Multiplayer offers Local Play; stage select opens only the stages flagged for
        // the trial's multiplayer (the fourth gives the refusal sound), and both players play.
        [Fact]
        public void TrialLocalPlayOpensOnlyTheTrialStages()
        {
            PlayerInfo[] players = null;
            string output = GameRunner.Run(ToControllerSelect + "2 A\nwait 180\n" +
                "1 DPadRight\nwait 40\n1 DPadRight\nwait 40\n1 DPadRight\nwait 150\n1 A\nwait 60\n" +
                "1 DPadLeft\nwait 150\n1 A\nwait 800\nscreen\n",
                inspect: game => players = ((PlayerManager)game.Services.GetService(typeof(PlayerManager))).PlayerInfo);

            Assert.Equal(new[] { "TitleScene", "ControllerSelectScene", "StageSelectScene", "PlayGameScene" }, Scenes(output));
            Assert.Equal(PlayerIndex.Two, players[1].Index);
            Assert.Contains("audio: SE_05_Buzzer", output);
            Assert.Contains("audio: Song03_Main", output);
            Assert.Equal(4, Regex.Matches(Screens(output)[0], "^sprite image/interface", RegexOptions.Multiline).Count);
        }

        [Fact]
        public void ControllerSelectLeavesOnlyThroughPlayerOne()
        {
            // Other pads' B and unplugging a free pad change nothing; a joined player two is
            // cleared when stage select goes back to controller select.
            PlayerInfo[] players = null;
            string output = GameRunner.Run(ToControllerSelect +
                "3 B\nwait 30\nunplug 2\nwait 30\n3 A\nwait 180\n1 B\nwait 180\n", fullVersion: true,
                inspect: game => players = ((PlayerManager)game.Services.GetService(typeof(PlayerManager))).PlayerInfo);

            Assert.Equal(new[] { "TitleScene", "ControllerSelectScene", "StageSelectScene", "ControllerSelectScene" }, Scenes(output));
            Assert.Equal(PlayerIndex.One, players[0].Index);
            Assert.Null(players[1]);

            // Player one's B, Back, or unplugging its pad returns to the title.
            output = GameRunner.Run(ToControllerSelect + "1 B\nwait 120\n" +
                AgainToControllerSelect + "1 Back\nwait 120\n" +
                AgainToControllerSelect + "unplug 1\nwait 120\n", fullVersion: true);

            Assert.Equal(new[] { "TitleScene", "ControllerSelectScene", "TitleScene", "ControllerSelectScene",
                "TitleScene", "ControllerSelectScene", "TitleScene" }, Scenes(output));
        }
    }
}
