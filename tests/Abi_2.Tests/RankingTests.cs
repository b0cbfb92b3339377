using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Abi_2.Player;
using Abi_2.PlayGame;
using Microsoft.Xna.Framework;
using Xunit;

namespace Abi_2.Tests
{
    public class RankingTests
    {
        // Press start: player one signs in and the storage selector picks the test's folder.
        const string PressStart = "wait 60\n1 Start\nwait 90\n";

        // Main menu: down three times to LeaderBoards.
        const string LeaderBoards = "1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 A\nwait 120\n";

        // Arcade, the first stage on Normal. The left cursor goes onto the second block (blue and
        // red, one 2x2 square) and LT catches it; let go, it scores on the blue panel: 750 and
        // Max SS 1 (300), 1050 in all, a D. After the song the result, A to the game-over scene,
        // Quit to the ranking's name entry.
        const string PlayToNameEntry =
            "1 A\nwait 300\n1 A\nwait 916\n1 LS:1,-0.25 x58\n1 LT x10\nwait 1953\n" +
            "1 A\nwait 300\n1 DPadDown\nwait 10\n1 A\nwait 120\n";

        // A adds K; Right, A adds L; B deletes it; Left twice to J; A, A fill the three letters and
        // the cursor jumps to END; A on END keeps "KJJ" and saves.
        const string EnterName =
            "1 A\nwait 5\n1 DPadRight\nwait 20\n1 A\nwait 5\n1 B\nwait 5\n" +
            "1 DPadLeft\nwait 20\n1 DPadLeft\nwait 20\n1 A\nwait 5\n1 A\nwait 5\n1 A\nwait 60\n";

        // The Back button's "Title".
        const string Back = "1 A\nwait 100\n";

        [Fact]
        public void NameEnteredAfterAGameOverIsSavedAndShownAfterANewStart()
        {
            string storage = GameRunner.NewStorage();
            string output = GameRunner.Run(PressStart + PlayToNameEntry + EnterName + "screen\n" + Back, fullVersion: true, storage: storage);

            Assert.Contains("scene: GameOverScene\n", output);
            Assert.Contains("scene: RankingScene\n", output);
            Assert.Contains("text \"KJJ\" 980,148", LastScreen(output));
            Assert.Contains("text \"1\" 760,148", LastScreen(output));
            Assert.Equal("scene: TitleScene", Scenes(output).Last());

            SaveData saved = ReadSaved(storage, "KJJ");
            Assert.Equal("KJJ", saved.RankData[0].GamerName);
            Assert.Equal(1050, saved.RankData[0].Score);
            Assert.Equal(1, saved.RankData[0].MaxSS);
            Assert.All(saved.RankData.Skip(1), row => Assert.Equal("---", row.GamerName));

            string view = GameRunner.Run(PressStart + "# mark\n" + LeaderBoards + "screen\n" + Back, fullVersion: true, storage: storage,
                setup: game => WaitForLoad(game, "KJJ"));

            string screen = LastScreen(view);
            Assert.Contains("text \"" + saved.RankData[0].Score + "\" 420,148", screen);
            Assert.Contains("text \"KJJ\" 980,148", screen);
            Assert.Equal(new[] { "scene: TitleScene", "scene: RankingScene", "scene: TitleScene" }, Scenes(view));
        }

        [Fact]
        public void NewScoreTakesItsPlaceAfterEqualScoresAndTheOldTenthDrops()
        {
            string storage = GameRunner.NewStorage();
            long[] scores = { 9000, 8000, 7000, 6000, 5000, 4000, 3000, 1050, 150, 100 };
            SaveData seed = new SaveData();
            for (int i = 0; i < 10; i++)
                seed.RankData[i] = new ScoreData { Score = scores[i], MaxSS = i, GamerName = "P" + i };
            WriteSaved(storage, seed);

            long total = 0;
            GameRunner.Run(PressStart + "# mark\n" + PlayToNameEntry + EnterName, fullVersion: true, storage: storage,
                setup: game => WaitForLoad(game, "P0"),
                inspect: game => total = ((GameInfoService)game.Services.GetService(typeof(GameInfoService))).TotalScore);

            // The seeded table is made for the run's score; the stage's scoring decides it.
            Assert.Equal(1050, total);
            SaveData saved = ReadSaved(storage, "KJJ");
            Assert.Equal(new long[] { 9000, 8000, 7000, 6000, 5000, 4000, 3000, 1050, 1050, 150 }, saved.RankData.Select(r => r.Score));
            Assert.Equal(new[] { "P0", "P1", "P2", "P3", "P4", "P5", "P6", "P7", "KJJ", "P8" }, saved.RankData.Select(r => r.GamerName));
        }

        [Fact]
        public void SavedDataStaysClosedInATrialAndWhenTheDeviceIsDeclined()
        {
            string storage = GameRunner.NewStorage();
            SaveData seed = new SaveData();
            for (int i = 0; i < 10; i++)
                seed.RankData[i] = new ScoreData { Score = 100 - i, GamerName = "P" + i };
            WriteSaved(storage, seed);

            StorageManager trialStorage = null;
            string trial = GameRunner.Run(PressStart + "wait 120\n", storage: storage,
                inspect: game => trialStorage = (StorageManager)game.Services.GetService(typeof(StorageManager)));

            Assert.Contains("guide: signed in Player1", trial);
            Assert.DoesNotContain("guide: storage", trial);
            Assert.Equal("---", trialStorage.SaveData.RankData[0].GamerName);

            // Full version: the selector is cancelled (box 1), the warning's OK (box 0) turns saving off.
            StorageManager declined = null;
            string full = GameRunner.Run("wait 60\n1 Start\nbox 1\nwait 90\nbox 0\nwait 120\n", fullVersion: true, storage: storage,
                inspect: game => declined = (StorageManager)game.Services.GetService(typeof(StorageManager)));

            Assert.Contains("guide: storage cancelled", full);
            Assert.Contains("guide: message \"Notice\" \"No storage device was chosen.", full);
            Assert.Contains("guide: answer 0 \"OK\"", full);
            Assert.Single(full.Split('\n'), line => line.StartsWith("guide: storage selector"));
            Assert.False(declined.IsSave);
            Assert.Equal("---", declined.SaveData.RankData[0].GamerName);
        }

        // The marked line holds the game until its load thread has read the saved table.
        static void WaitForLoad(GameMain game, string firstName)
        {
            // The storage manager is made when the game initialises, after this setup.
            StandIn.Input = new MarkedInput(StandIn.Input, () =>
            {
                StorageManager storage = (StorageManager)game.Services.GetService(typeof(StorageManager));
                GameRunner.WaitFor(() => storage.SaveData.RankData[0].GamerName == firstName);
            });
        }

                static string SaveFile(string storage)
        {
            return Path.Combine(storage, "Musicus2", "Musicus2.sav");
        }

        static void WriteSaved(string storage, SaveData data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SaveFile(storage)));
            using (FileStream stream = File.Create(SaveFile(storage)))
                new XmlSerializer(typeof(SaveData)).Serialize(stream, data);
        }

        // The game saves on a thread of its own that may still be writing when the run returns.
        static SaveData ReadSaved(string storage, string name)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (true)
            {
                try
                {
                    string text = File.ReadAllText(SaveFile(storage));
                    if (text.Contains(name) && text.Contains("</SaveData>"))
                        return (SaveData)new XmlSerializer(typeof(SaveData)).Deserialize(new StringReader(text));
                }
                catch (IOException)
                {
                }
                if (DateTime.Now > end)
                    throw new TimeoutException("no saved data with " + name);
                Thread.Sleep(10);
            }
        }

        static string[] Scenes(string output)
        {
            return output.Split('\n').Where(line => line.StartsWith("scene: ")).ToArray();
        }

        static string LastScreen(string output)
        {
            return output.Substring(output.LastIndexOf("screen:\n", StringComparison.Ordinal));
        }
    }
}
