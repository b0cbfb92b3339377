/*
 * Checks which visualizer each stage draws, how stages that name none pick one, and the Hexa
 * visualizer's console, by running the game on scripted input and searching its text output. Most
 * runs start in the full version with a storage folder whose save opens all ten stages, pass the
 * Free Play mark only after the load thread has read that save, turn the stage ring to a stage and
 * capture a screen. AssertShows then compares a screen with the Draws row for a VisualizerType and
 * rejects the folder paths of every other visualizer in Folders.
 */
using System.IO;
using System.Linq;
using System.Text;
using Abi_2.Player;
using Abi_2.PlayGame;
using Microsoft.Xna.Framework;
using Xunit;
using VisualizerType = Abi_2.Stage.Visualizer.VisualizerType;

namespace Abi_2.Tests
{
    public class VisualizerTests
    {
        /// <summary>
        /// Unlike the ranking tests, this start also answers the sign-in box with its first button
        /// before the title menu.
        /// </summary>
        const string PressStart = "wait 60\n1 Start\nwait 30\nbox 0\nwait 120\n";
        // Full version title menu: Arcade, Multiplayer, Free Play...; Free copies the saved open stages,
        // so the mark first waits for the game's load thread to have read them.
        const string FreePlay = "# mark\n1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 A\nwait 400\n";

        /// <summary>
        /// Used as setup: the wrapped input blocks at the "# mark" line in FreePlay, so Free Play
        /// cannot copy the open stages before the save is loaded.
        /// </summary>
        static void WaitForOpenStages(GameMain game)
        {
            // The storage manager is made when the game initialises, after this setup.
            StandIn.Input = new MarkedInput(StandIn.Input, () =>
            {
                StorageManager storage = (StorageManager)game.Services.GetService(typeof(StorageManager));
                // AllStagesOpen sets all ten flags, so the last one being true shows the seeded
                // save has been read.
                GameRunner.WaitFor(() => storage.SaveData.OpenStage[9]);
            });
        }

        // What each visualizer draws, by VisualizerType: TestVisualizer3 draws its sprite scene, the others their effects.
        static readonly string[][] Draws =
        {
            new[] { "sprite blank 96,56,128,128", "sprite RenderSurface 0,0,1280,720" },
            new[] { "draw Visualizer/Bone/Fx/Spine/HardwareInstancing ", "draw Visualizer/Bone/Fx/Amber/Amber ", "draw Visualizer/Bone/Fx/Wave/Height " },
            new[] { "draw Visualizer/Hexa/Fx/Hexagon/Scene ", "draw Effects/VolumeFog/DepthFogCW ", "draw Visualizer/Hexa/Fx/BackGround/BackGround " },
            new[] { "draw Visualizer/MirrorBall/Fx/SolarSystem/SolarSystem ", "draw Visualizer/MirrorBall/Fx/Particle/Default " },
            new[] { "draw Visualizer/Butterfly/Fx/Curtain/Curtain ", "draw Visualizer/Butterfly/Fx/Effect/Ring ", "draw Visualizer/Butterfly/Fx/Stem/Default " },
            new[] { "draw Visualizer/Laser/Fx/Laser/Laser ", "draw Effects/Bloom/Bloom " },
            new[] { "draw Visualizer/Gear/Fx/InstancedModel/Hardware ", "draw Visualizer/Gear/Fx/InstancedModel/Board " },
        };

        /// <summary>
        /// Rows follow Draws and VisualizerType, so Folders[i] is the asset folder of the
        /// visualizer whose draws Draws[i] lists.
        /// </summary>
        static readonly string[] Folders = { "Test", "Bone", "Hexa", "MirrorBall", "Butterfly", "Laser", "Gear" };

        /// <summary>A storage folder whose save data has every stage open.</summary>
        static string AllStagesOpen()
        {
            string storage = GameRunner.NewStorage();
            string folder = Path.Combine(storage, "Musicus2");
            Directory.CreateDirectory(folder);
            // One flag for each of the ten stages; the save written here holds nothing but the
            // open stages.
            string open = string.Concat(Enumerable.Repeat("<boolean>true</boolean>", 10));
            File.WriteAllText(Path.Combine(folder, "Musicus2.sav"),
                "<?xml version=\"1.0\"?><SaveData><OpenStage>" + open + "</OpenStage></SaveData>");
            return storage;
        }

        /// <summary>From the stage select's first stage, turns the ring to stage n and plays it.</summary>
        static string PlayStage(int n)
        {
            StringBuilder input = new StringBuilder();
            // n - 1 presses: for stage 3, two DPadRight steps of 60 frames each, then a wait
            // before A starts it.
            for (int i = 1; i < n; i++)
                input.Append("1 DPadRight\nwait 60\n");
            return input.Append("wait 180\n1 A\n").ToString();
        }

        static string[] Screens(string output)
        {
            // The text before the first marker holds no screen, so index 0 is the first captured
            // screen.
            return output.Split("screen:\n").Skip(1).ToArray();
        }

        static void AssertShows(string screen, int type)
        {
            foreach (string line in Draws[type])
                Assert.Contains(line, screen);
            // The loop starts at 1, so only the six folders from "Bone" on are checked as absent.
            for (int other = 1; other < Folders.Length; other++)
                if (other != type)
                    Assert.DoesNotContain("Visualizer/" + Folders[other] + "/", screen);
        }

        /// <summary>
        /// Each stage number is paired with the visualizer its stage names, from the first to the
        /// seventh stage.
        /// </summary>
        [Theory]
        [InlineData(1, VisualizerType.Corocoro)]
        [InlineData(2, VisualizerType.Bone)]
        [InlineData(3, VisualizerType.Hexa)]
        [InlineData(4, VisualizerType.MirrorBall)]
        [InlineData(5, VisualizerType.Butterfly)]
        [InlineData(6, VisualizerType.Laser)]
        [InlineData(7, VisualizerType.Gear)]
        public void StageDrawsTheVisualizerItNames(int stage, VisualizerType type)
        {
            // The screen is taken 300 frames after A, with the stage's visualizer drawing.
            string output = GameRunner.Run(PressStart + FreePlay + PlayStage(stage) + "wait 300\nscreen\n",
                fullVersion: true, storage: AllStagesOpen(), setup: WaitForOpenStages);

            Assert.Contains("scene: PlayGameScene", output);
            AssertShows(Screens(output).Last(), (int)type);
        }

        [Fact]
        public void StagesThatNameNoneTakeAVisualizerNotPlayedLately()
        {
            // Stage 8 names no visualizer; it is played four times, back through the pause menu's stage select.
            const string again = "1 Start\nwait 60\n1 DPadDown\nwait 10\n1 DPadDown\nwait 10\n1 A\nwait 400\n1 A\nwait 300\nscreen\n";
            GameInfoService info = null;
            string output = GameRunner.Run(PressStart + FreePlay + PlayStage(8) + "wait 300\nscreen\n" + again + again + again,
                fullVersion: true, storage: AllStagesOpen(), setup: WaitForOpenStages,
                inspect: game => info = game.Services.GetService(typeof(GameInfoService)) as GameInfoService);

            // A history of the last four picks, newest first.
            VisualizerType[] played = info.PlayedVisualizerType;
            // Four distinct values: no visualizer came back within the four plays.
            Assert.Equal(4, played.Distinct().Count());
            // Max bounds the enum and must never be chosen.
            Assert.DoesNotContain(VisualizerType.Max, played);
            string[] screens = Screens(output);
            // One screen for the first play and one for each of the three repeats.
            Assert.Equal(4, screens.Length);
            // The newest pick is first in the history.
            for (int i = 0; i < 4; i++)
                AssertShows(screens[i], (int)played[3 - i]);
        }

        [Fact]
        public void HexaConsoleSetsValuesSwitchesModeAndHelpsOnAWrongArgument()
        {
            // Trial: the single-player menu opens stages 1-3; stage 3 names the Hexa visualizer.
            string output = GameRunner.Run(PressStart + "1 A\nwait 400\n" + PlayStage(3) + "wait 120\n"
                + "key Tab\nwait 2\ntype fogscl 0.5\nwait 20\ntype dm bg\nwait 20\ntype fogscl 1\nwait 20\n"
                + "type depth x\nwait 20\ntype depth 3\nwait 20\n");

            // Tab opens the console; each typed command echoes as "> command" and is followed by
            // its reply.
            string[] console = output.Split('\n').Where(l => l.StartsWith("console: ")).ToArray();
            // After "dm bg" switches to Background mode, fogscl is no longer known, and a
            // non-number for depth prints its usage.
            Assert.Equal(new[]
            {
                "console: > fogscl 0.5",
                "console: fogscl = 0.5",
                "console: > dm bg",
                "console: Debug mode: Background",
                "console: > fogscl 1",
                "console: error: unknown command: fogscl",
                "console: > depth x",
                "console: depth [depth]",
                "console: Options:",
                "console:         depth(float)   Backgound depth.",
                "console: > depth 3",
                "console: depth = 3",
            }, console);
        }
    }
}
