/*
 * Each test plays a scripted run of waits and button presses through GameRunner, then checks the
 * logged output for scenes, audio, guide events and drawn text. Together they cover the title's
 * path from press start to the main menu, the trial and full-version menus, and the store's unlock
 * entry.
 */
using Xunit;

namespace Abi_2.Tests
{
    public class TitleTests
    {
        // Press start with A, answer the sign-in box, then the main menu.
        const string PressStart = "wait 60\n1 Start\nwait 30\nbox 0\nwait 60\n";

        [Fact]
        public void TrialTitleGoesThroughPressStartAndTheTrialMenuToStageSelect()
        {
            // The screen command dumps the main menu as drawn; A on its first entry, Arcade, then
            // reaches stage select.
            string output = GameRunner.Run(PressStart + "screen\n1 A\nwait 120\n");

            Assert.StartsWith("scene: TitleScene", output);
            Assert.Contains("audio: bgm_00", output);
            Assert.Contains("guide: signin panes 1", output);
            Assert.Contains("text \"Unlock Full Game\"", output);
            Assert.DoesNotContain("text \"Rankings\"", output);
            Assert.Contains("scene: StageSelectScene", output);
        }

        [Fact]
        public void FullVersionMenuOpensTheRankingView()
        {
            // Three DPadDown presses move to the fourth menu entry, which is Rankings in the full
            // version.
            string output = GameRunner.Run(PressStart + "screen\n1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 A\nwait 120\n", fullVersion: true);

            Assert.Contains("text \"Rankings\"", output);
            Assert.DoesNotContain("text \"Unlock Full Game\"", output);
            Assert.Contains("scene: RankingScene", output);
        }

        // Unpaid, the store leaves the player out: the title is back at press start, and entering
        // again opens the trial menu, whose Arcade reaches stage select.
        [Fact]
        public void TrialUnlockOpensTheStoreAndTheGameStaysATrial()
        {
            // Four DPadDown presses reach the trial menu's fifth entry, where A opens the store.
            string output = GameRunner.Run(PressStart + "1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 A\nwait 60\n"
                + "screen\n1 Start\nwait 60\nscreen\n1 A\nwait 120\n");

            // parts[0] holds output before the first dump, parts[1] lies between the two dumps,
            // and parts[2] follows the second.
            string[] parts = output.Split("screen:\n");
            Assert.Contains("guide: marketplace 1", parts[0]);
            Assert.DoesNotContain("scene: StageSelectScene", parts[0]);
            Assert.Contains("text \"Press START or A\"", parts[1]);
            Assert.Contains("text \"Unlock Full Game\"", parts[2]);
            Assert.Contains("scene: StageSelectScene", parts[2]);
        }
    }
}
