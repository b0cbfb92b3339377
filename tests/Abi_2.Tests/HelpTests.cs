using System;
using System.Linq;
using Xunit;

namespace Abi_2.Tests
{
    public class HelpTests
    {
        // Press start, answer the sign-in box, pick Help (fourth in the trial menu), wait out the fades.
        const string OpenHelp = "wait 60\n1 Start\nwait 30\nbox 0\nwait 60\n"
            + "1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 A\nwait 120\nscreen\n";
        // A on the focused button (Next when a page opens); the new page is drawn on the next frame.
        const string Press = "1 A\nwait 1\nscreen\n";
        const string PressBack = "1 DPadLeft\nwait 2\n" + Press;

        static readonly string[] Captions = { "Controls", "Catching Panels", "Rules", "Chains", "Online Play" };

        // The screens printed after the help scene started, each with the page captions it shows.
        static string[] HelpScreens(string output)
        {
            string help = output.Substring(output.IndexOf("scene: HelpScene", StringComparison.Ordinal));
            return help.Split("screen:\n").Skip(1)
                .Select(screen => string.Join(",", Captions.Where(c => screen.Contains("text \"" + c + "\" 120,100"))))
                .ToArray();
        }

        [Fact]
        public void TrialHelpPagesGoForwardAndBackAndBackOnTheFirstPageReturnsToTheTitle()
        {
            string output = GameRunner.Run(OpenHelp + Press + Press + Press + Press
                + PressBack + PressBack + PressBack + PressBack + PressBack + "wait 120\n");

            Assert.Contains("scene: HelpScene", output);
            Assert.Equal(new[] { "Controls", "Catching Panels", "Rules", "Chains", "Online Play",
                "Chains", "Rules", "Catching Panels", "Controls", "Controls" }, HelpScreens(output));
            Assert.Contains("text \"Left stick / right stick: move your two cursors.", output);
            Assert.Contains("text \"Two players play the same song.", output);
            Assert.EndsWith("scene: TitleScene", output.TrimEnd().Split('\n').Last(l => l.StartsWith("scene: ")));
        }

        [Fact]
        public void NextOnTheLastHelpPageReturnsToTheTitle()
        {
            string output = GameRunner.Run(OpenHelp + Press + Press + Press + Press + Press + "wait 120\nscreen\n");

            Assert.Equal(new[] { "Controls", "Catching Panels", "Rules", "Chains", "Online Play", "Online Play", "" },
                HelpScreens(output));
            Assert.Contains("text \"Press START or A\"", output.Substring(output.LastIndexOf("scene: TitleScene", StringComparison.Ordinal)));
        }
    }
}
