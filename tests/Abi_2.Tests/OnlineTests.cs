/*
 * Plays online matches from start to finish. GameRunner drives the game by script, and an
 * OtherMachine component inside the same game acts as the partner under its own gamertag, sending
 * and logging the game's packets. PacedInput wraps the script so that an "until NAME" line holds
 * it back until the test's step NAME returns true. The steps sit between the script and the
 * partner: they start hosting, accept invites, send gauge, item and pause packets, or close the
 * partner's session. The tests then check the printed screens, the scene order, the partner's Log
 * and the game's services.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Abi_2.Player;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Abi_2.Tests
{
    public class OnlineTests
    {
        // Press start, answer the sign-in box, then Multiplayer > Xbox LIVE on the full version's menu.
        const string ToOnlineMenu = "wait 60\n1 Start\nwait 30\nbox 0\nwait 60\n1 DPadDown\nwait 5\n1 A\nwait 60\n1 DPadDown\nwait 5\n1 A\nwait 60\n";

        // Play with a Friend, then the invite: the partner (steps "hosting" and "accept") joins.
        const string ToFriendSession = ToOnlineMenu
            + "1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 A\nuntil hosting\nwait 60\n"
            + "1 A\nwait 30\nuntil accept\nwait 120\n";

        // Runs the game with the other machine on its thread; "until NAME" lines of the script wait
        // for (or run) steps[NAME].
        static string Run(string script, bool fullVersion, OtherMachine other, Dictionary<string, Func<bool>> steps, Action<GameMain> inspect = null)
        {
            // The setup gives the partner the game, so that GameNetwork and Main resolve. Adding
            // it as a component runs its Update every frame. Wrapping the current input reader
            // makes the script's "until" lines pause on the test's steps.
            return GameRunner.Run(script, fullVersion, inspect: inspect, setup: game =>
            {
                other.Main = game;
                game.Components.Add(other);
                StandIn.Input = new PacedInput(StandIn.Input, steps);
            });
        }

        // The widths of the partner's three track bars, drawn from the right end at x 1143.
        static int[] RemoteGauge(string screen)
        {
            // Width per track row; a row that matches no bar stays 0.
            int[] widths = new int[3];
            foreach (Match m in Regex.Matches(screen, @"sprite Debug/WhiteTexture (\d+),(598|608|618),(\d+),8"))
            {
                int x = int.Parse(m.Groups[1].Value), w = int.Parse(m.Groups[3].Value);
                // The partner's bars are anchored at the right edge, so only bars whose x + width
                // reaches 1143 count. The row y picks the index: 608 gives (608 − 598) / 10 = 1.
                if (x + w == 1143)
                    widths[(int.Parse(m.Groups[2].Value) - 598) / 10] = w;
            }
            return widths;
        }

        static int LocalGaugeWidth(string screen)
        {
            // Only this side's first bar at x 121, row 598 is read; if nothing is drawn there, the
            // width is 0.
            Match m = Regex.Match(screen, @"sprite Debug/WhiteTexture 121,598,(\d+),8");
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        [Fact]
        public void FriendMatchGoesFromTheLobbyThroughPlayToTheOnlineResultAndRetriesTogether()
        {
            OtherMachine other = new OtherMachine();
            // Each key is a name used in an "until" line of the script. "hosting" and "joined"
            // only wait, while the rest act and return true, so the script moves on at once.
            var steps = new Dictionary<string, Func<bool>>
            {
                ["hosting"] = () => other.GameNetwork.State == NetworkStateType.Lobby,
                ["accept"] = () => { other.AcceptInvite(); return true; },
                // The partner's gauge, then a green item taken and used: it drains half of this side's tracks.
                ["gauge"] = () => { other.Send(GamePacketType.SyncGauge, 500, 0, 0); return true; },
                ["item"] = () => { other.Send(GamePacketType.ItemGet, 4); other.Send(GamePacketType.ItemUse); return true; },
                ["pause"] = () => { other.Send(GamePacketType.SetPause, true); return true; },
                ["resume"] = () => { other.Send(GamePacketType.SetPause, false); return true; },
                // The game left: the partner has nobody left, and looks for a session again.
                ["gone"] = () => { other.Session.Update(); return other.Session.RemoteGamers.Count == 0 && other.Rejoin(); },
                ["joined"] = () => other.Session != null,
            };
            // Each "screen" line adds one entry to the split below. Index 0 is the text before the
            // first screen, 1 is the lobby, 2 to 5 are the play around the gauge, item and pause,
            // and 6 is the result.
            string script = ToFriendSession + "screen\n"
                + "1 A\nwait 200\n1 DPadRight\nwait 120\n1 A\nwait 600\n"                         // ready; the host picks stage 2
                + "screen\nuntil gauge\nwait 5\nscreen\nuntil item\nwait 5\nscreen\n"
                + "until pause\nwait 100\nscreen\nuntil resume\nwait 2500\nscreen\n"                // the song ends: the result
                + "1 A\nwait 60\n1 A\nwait 200\n"                                                   // Retry
                + "1 Start\nwait 60\n1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 A\nwait 300\nuntil gone\n" // quit
                + "1 Start\nwait 60\n1 DPadDown\nwait 5\n1 A\nwait 60\n1 DPadDown\nwait 5\n1 A\nwait 60\n"
                + "1 DPadDown\nwait 5\n1 DPadDown\nwait 5\n1 A\nuntil joined\nwait 60\n";         // Create Session; the partner joins again
            string output = Run(script, true, other, steps);
            string[] screens = output.Split("screen:\n");

            Assert.Contains("guide: invite 1", output);
            Assert.Contains("text \"Player1\" 200,200", screens[1]);
            Assert.Contains("text \"Rival\" 200,320", screens[1]);
            Assert.Contains("text \"READY\" 720,320", screens[1]);
            // In the lobby the game sends, in this order: its open stages as ten flags, its
            // avatar, the host's song change and selection, then its ready.
            Assert.Equal(new[] { "SendOpenStage 1 1 1 0 0 0 0 0 0 0", "AvatarData", "ChangeSong 1 1", "SelectSong 1 1", "SetReady" }, other.Log.GetRange(0, 5));
            // The partner's gauge is drawn from the right (its red track only, once synced); the green
            // item drains half of this side's.
            int[] start = RemoteGauge(screens[2]);
            // Before any sync, the partner's three bars are equal and over 100 px wide. After
            // SyncGauge 500, 0, 0, only the first track still has width (17 px).
            Assert.True(start[0] > 100 && start[1] == start[0] && start[2] == start[0], string.Join(",", start));
            Assert.Equal(new[] { 17, 0, 0 }, RemoteGauge(screens[3]));
            // The item should take at least half of this side's first bar; the +1 allows for
            // rounding.
            int before = LocalGaugeWidth(screens[3]), after = LocalGaugeWidth(screens[4]);
            Assert.True(before > 100 && after <= before / 2 + 1, before + " -> " + after);
            Assert.Contains("text \"Pause\"", screens[5]);
            Assert.Contains("SetPause True", other.Log);
            // Both totals and who won.
            Assert.Contains("text \"Rival\" 1140,150", screens[6]);
            // 1234 is the partner's TotalScore, sent in the SyncScore that answers the game's
            // EndGame.
            Assert.Contains("text \"1234\" 900,428", screens[6]);
            Assert.Contains("text \"LOSE\" 450,490", screens[6]);
            Assert.Contains("text \"WIN\" 1050,490", screens[6]);
            Assert.Contains("EndGame", other.Log);
            Assert.Contains("RetryGame", other.Log);
            string scenes = string.Join(",", Regex.Matches(output, "scene: (\\w+)").Select(m => m.Groups[1].Value));
            // The run must end with the match, the retry back into play, the quit to the title,
            // and a new session's lobby.
            Assert.EndsWith("LobbyScene,StageSelectScene,PlayGameScene,ResultScene,PlayGameScene,TitleScene,LobbyScene", scenes);
            // The quit left nothing behind for the next session: its partner gets only the lobby's packets.
            Assert.Equal(new[] { "SendOpenStage 1 1 1 0 0 0 0 0 0 0", "AvatarData" }, other.Log.GetRange(other.Log.IndexOf("--") + 1, other.Log.Count - other.Log.IndexOf("--") - 1));
        }

        [Fact]
        public void PartnerLeavingAfterTheScoresAreSyncedOpensTheResultThenTheTitle()
        {
            OtherMachine other = new OtherMachine();
            var steps = new Dictionary<string, Func<bool>>
            {
                ["hosting"] = () => other.GameNetwork.State == NetworkStateType.Lobby,
                ["accept"] = () => { other.AcceptInvite(); return true; },
                // Both scores are sent: the partner's machine goes away while the play fades out.
                ["scored"] = () =>
                {
                    // The step keeps the script waiting until the game has sent its score, and
                    // only then closes the partner's session.
                    if (!other.Log.Exists(line => line.StartsWith("SyncScore")))
                        return false;
                    other.Session.Dispose();
                    return true;
                },
            };
            string script = ToFriendSession + "1 A\nwait 200\n1 DPadRight\nwait 120\n1 A\n"
                + "wait 2500\nuntil scored\nwait 600\n";
            string output = Run(script, true, other, steps);

            // The result opens without avatars, then tells of the lost partner and goes to the title.
            string scenes = string.Join(",", Regex.Matches(output, "scene: (\\w+)").Select(m => m.Groups[1].Value));
            Assert.EndsWith("PlayGameScene,ResultScene,TitleScene", scenes);
            // The lost-connection message must come right after the result scene opens, with
            // nothing in between.
            Assert.Contains("scene: ResultScene\nguide: message \"Error\" \"The connection to the other player was lost.", output);
        }

        [Fact]
        public void QuickMatchClientFollowsTheHostsStageAndGoesBackToTheTitleWhenThePartnerIsLost()
        {
            OtherMachine other = new OtherMachine();
            // These flags travel to the game in SendOpenStage when it asks; the test later finds
            // them unchanged in the game's NetworkOpenStage.
            other.OpenStage = new[] { true, false, false, false, true, false, false, false, false, false };
            PlayGame.GameInfoService info = null;
            // These start at values the "playing" step overwrites, and the step copies the game's
            // state before the partner leaves.
            int stageNo = -1;
            PlayGame.GameDifficultyType difficulty = PlayGame.GameDifficultyType.Easy;
            var steps = new Dictionary<string, Func<bool>>
            {
                ["host"] = () => { other.Host(0); return true; },
                // The game found the session and, its search thread done, asks for the open stages.
                ["lobby"] = () => other.Log.Contains("RequestOpenStage"),
                ["change"] = () => { other.Send(GamePacketType.ChangeSong, 4, 2); return true; },
                ["select"] = () => { other.Send(GamePacketType.SelectSong, 4, 2); return true; },
                ["playing"] = () =>
                {
                    info = (PlayGame.GameInfoService)other.Main.Services.GetService(typeof(PlayGame.GameInfoService));
                    stageNo = info.StageNo;
                    difficulty = info.Difficulty;
                    return true;
                },
                ["lost"] = () => { other.Session.Dispose(); return true; },
            };
            // The partner hosts before the menus are walked, so Quick Match finds its session and
            // the game joins as the client.
            string script = "until host\n" + ToOnlineMenu
                + "1 A\nuntil lobby\nwait 60\nscreen\n"                               // Quick Match
                + "1 A\nwait 200\nscreen\n"                                            // ready: the host starts
                + "until change\nwait 120\nuntil select\nwait 300\nuntil playing\n"  // the host picks stage 5, Hard
                + "wait 300\nuntil lost\nwait 200\n";                                 // the host's machine goes away
            NetworkManager network = null;
            string output = Run(script, true, other, steps,
                game => network = (NetworkManager)game.Services.GetService(typeof(NetworkManager)));
            string[] screens = output.Split("screen:\n");

            Assert.Contains("text \"Rival\" 200,200", screens[1]);
            Assert.Contains("text \"Player1\" 200,320", screens[1]);
            Assert.Contains("text \"The host is choosing a stage...\"", screens[2]);
            Assert.Equal(other.OpenStage, info.NetworkOpenStage);
            // The host's ChangeSong and SelectSong carry 4 and 2. The client takes 4 as its
            // StageNo and 2 as Hard.
            Assert.Equal(4, stageNo);
            Assert.Equal(PlayGame.GameDifficultyType.Hard, difficulty);
            // As the client, the game asks for stages, sends its avatar and its ready, and sends
            // no song packets of its own.
            Assert.Equal(new[] { "RequestOpenStage", "AvatarData", "SetReady" }, other.Log);
            string lost = "guide: message \"Error\" \"The connection to the other player was lost.";
            Assert.Contains(lost, output);
            // After the message, the only scene that opens is the title.
            string scenes = string.Join(",", Regex.Matches(output.Substring(output.IndexOf(lost)), "scene: (\\w+)").Select(m => m.Groups[1].Value));
            Assert.Equal("TitleScene", scenes);
            Assert.EndsWith("LobbyScene,StageSelectScene,PlayGameScene", string.Join(",", Regex.Matches(output.Substring(0, output.IndexOf(lost)), "scene: (\\w+)").Select(m => m.Groups[1].Value)));
            // Once the partner is lost, the game has no network session left.
            Assert.Null(network.NetworkSession);
        }

        [Fact]
        public void TrialInviteWithNoSessionShowsTheErrorAndAnOfferedInviteJoinsTheInvitersLobby()
        {
            OtherMachine other = new OtherMachine();
            var steps = new Dictionary<string, Func<bool>>
            {
                ["offer"] = () => { other.Host(1); Guide.ShowGameInvite(PlayerIndex.One, null); return true; },
                ["lobby"] = () => other.Log.Contains("RequestOpenStage"),
            };
            // The first invite comes before anything is hosted, so there is nothing to join and
            // the game shows the error.
            string script = "wait 60\ninvite 1\nwait 300\n"             // nothing to join: the error, then the title
                + "until offer\nwait 30\ninvite 1\nuntil lobby\nwait 60\nscreen\n";
            string output = Run(script, false, other, steps);

            string error = "guide: message \"Network Error\" \"The connection to the other player was lost.";
            Assert.Contains(error, output);
            // The first invite opens the lobby and falls back to the title; the offered invite
            // opens the lobby again.
            Assert.Equal("TitleScene,LobbyScene,TitleScene,LobbyScene", string.Join(",", Regex.Matches(output, "scene: (\\w+)").Select(m => m.Groups[1].Value)));
            // The error must show before the last title scene opens.
            Assert.True(output.IndexOf(error) < output.LastIndexOf("scene: TitleScene"));
            Assert.Contains("text \"Rival\" 200,200", output.Substring(output.LastIndexOf("screen:")));
            Assert.Contains("text \"Player1\" 200,320", output.Substring(output.LastIndexOf("screen:")));
            Assert.Equal(new[] { "RequestOpenStage", "AvatarData" }, other.Log);
        }
    }

    // The game's input script, where a line "until NAME" holds the script back, a frame at a time
    // (at most 10 s), until the test's step NAME returns true; a step may also just act and return
    // true. The game's lobby threads take real time (a 2 s pause), so the frames in between vary.
    internal sealed class PacedInput : TextReader
    {
        private readonly TextReader script;
        private readonly Dictionary<string, Func<bool>> steps;
        private readonly Stopwatch clock = new Stopwatch();
        /// <summary>
        /// Holds the name of the step being waited on, or null when the script is reading freely;
        /// clock times that wait.
        /// </summary>
        private string waiting;

        public PacedInput(TextReader script, Dictionary<string, Func<bool>> steps)
        {
            this.script = script;
            this.steps = steps;
        }

        public override string ReadLine()
        {
            // The loop lets several "until" lines in a row be handled in one call. A step that is
            // already true costs no frame at all.
            while (true)
            {
                if (waiting != null)
                {
                    // While the step is false and less than 10 s have passed, the game gets one
                    // empty frame. Sleep gives the game's lobby threads real time to run.
                    if (!steps[waiting]() && clock.Elapsed.TotalSeconds < 10)
                    {
                        Thread.Sleep(1);
                        return "wait 1";
                    }
                    waiting = null;
                }
                string line = script.ReadLine();
                // Lines other than "until", and the end of the script (null), go to the game
                // unchanged.
                if (line == null || !line.StartsWith("until "))
                    return line;
                // The step's name follows "until "; restarting the clock gives each wait its own
                // 10 s.
                waiting = line.Substring(6);
                clock.Restart();
            }
        }
    }

    // The other machine of the session, played by the test through the stand-in's API on the game's
    // thread, one step each frame, in the game's packets (GamePacketType and its payloads). It answers
    // like the game: open stages and avatar in the lobby, ready when it has them, and the play's
    // ready, end and score.
    internal sealed class OtherMachine : GameComponent
    {
        public const string Gamertag = "Rival";
        public NetworkSession Session;
        public GameMain Main;
        public NetworkManager GameNetwork { get { return (NetworkManager)Main.Services.GetService(typeof(NetworkManager)); } }
        public bool Joining;                       // joins the first session Find gives
        public int TotalScore = 1234;
        public bool[] OpenStage = { true, true, true, true, true, true, true, true, true, true };
        public readonly List<string> Log = new List<string>();
        private readonly PacketWriter writer = new PacketWriter();
        private readonly PacketReader reader = new PacketReader();
        private bool sentAvatar;

        public OtherMachine()
            : base(null)
        {
        }

        public void Host(int privateSlots)
        {
            // The session is created inside SimulateMachine's scope under the Gamertag, so it
            // belongs to the partner's machine and not to the game's player.
            using (NetworkSession.SimulateMachine(Gamertag))
                Session = NetworkSession.Create(NetworkSessionType.PlayerMatch, null, 2, privateSlots, null);
        }

        public void AcceptInvite()
        {
            // After joining, the partner does what the game's own client does: it asks for the
            // open stages and sends its avatar.
            using (NetworkSession.SimulateMachine(Gamertag))
                Session = NetworkSession.JoinInvited(1);
            Send(GamePacketType.RequestOpenStage);
            SendAvatar();
        }

        // Leaves the session (the game's machine is gone) and joins the next one Find gives.
        public bool Rejoin()
        {
            // Clearing sentAvatar makes the next session send the avatar again. Joining makes
            // Update search for a session each frame. The step that calls this ends with its true.
            Session.Dispose();
            Session = null;
            sentAvatar = false;
            Joining = true;
            Log.Add("--");
            return true;
        }

        public void Send(GamePacketType type, params object[] values)
        {
            // Each packet is its type byte followed by its values; a bool is written as a bool and
            // anything else is written as an int, so only bool and int payloads fit.
            writer.Write((byte)type);
            foreach (object value in values)
            {
                if (value is bool)
                    writer.Write((bool)value);
                else
                    writer.Write((int)value);
            }
            Session.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }

        public override void Update(GameTime gameTime)
        {
            // The search runs only after Rejoin and only until a session is found; a found session
            // gets the same opening packets as AcceptInvite sends.
            if (Session == null && Joining)
            {
                using (NetworkSession.SimulateMachine(Gamertag))
                {
                    AvailableNetworkSessionCollection found = NetworkSession.Find(NetworkSessionType.PlayerMatch, null, null);
                    if (found.Count > 0)
                    {
                        Session = NetworkSession.Join(found[0]);
                        Send(GamePacketType.RequestOpenStage);
                        SendAvatar();
                    }
                }
            }
            // A session closed by a step ends all of the partner's work, and no packets are read
            // after it.
            if (Session == null || Session.IsDisposed)
                return;
            Session.Update();
            LocalNetworkGamer me = Session.LocalGamers[0];
            // Every waiting packet is read this frame. Packets from the partner's own gamer are
            // skipped. One packet can hold several messages, so reading goes on to its end.
            while (me.IsDataAvailable)
            {
                NetworkGamer sender;
                me.ReceiveData(reader, out sender);
                if (sender.IsLocal)
                    continue;
                while (reader.Position < reader.Length)
                    Read((GamePacketType)reader.ReadByte());
            }
            // As host, the partner starts the match once both gamers are in the lobby and everyone
            // is ready.
            if (Session.IsHost && Session.SessionState == NetworkSessionState.Lobby && Session.AllGamers.Count == 2 && Session.IsEveryoneReady)
                Session.StartGame();
        }

        private void Read(GamePacketType type)
        {
            // Each case must read exactly its payload, or the next message in the same packet
            // would be read from the wrong place; the logged line is the type name plus the values
            // read.
            string line = type.ToString();
            switch (type)
            {
                case GamePacketType.SendOpenStage:
                    for (int i = 0; i < 10; i++)
                        line += reader.ReadBoolean() ? " 1" : " 0";
                    // The partner becomes ready once it has the game's open stages.
                    Session.LocalGamers[0].IsReady = true;
                    break;
                case GamePacketType.AvatarData:
                    // The avatar's length-prefixed bytes are skipped. The partner answers with its
                    // own avatar only if it has not sent one, and as host it is ready once an
                    // avatar arrives.
                    reader.ReadBytes(reader.ReadInt32());
                    if (!sentAvatar)
                        SendAvatar();
                    if (Session.IsHost)
                        Session.LocalGamers[0].IsReady = true;
                    break;
                case GamePacketType.RequestOpenStage:
                    // Each flag is boxed, so Send writes it as a bool.
                    Send(GamePacketType.SendOpenStage, Array.ConvertAll(OpenStage, b => (object)b));
                    break;
                case GamePacketType.ChangeSong:
                case GamePacketType.SelectSong:
                    line += " " + reader.ReadInt32() + " " + reader.ReadInt32();
                    break;
                case GamePacketType.SetPause:
                    line += " " + reader.ReadBoolean();
                    break;
                case GamePacketType.EracePanel:
                case GamePacketType.EraceScorePanel:
                case GamePacketType.ItemGet:
                case GamePacketType.SyncTotalScore:
                    line += " " + reader.ReadInt32();
                    break;
                case GamePacketType.SyncGauge:
                    for (int i = 0; i < 3; i++)
                        line += " " + reader.ReadInt32();
                    break;
                case GamePacketType.SyncScore:
                    for (int i = 0; i < 8; i++)
                        line += " " + reader.ReadInt32();
                    break;
                case GamePacketType.SetReady:
                    // Ready and the end of the game are echoed back. At EndGame the score goes out
                    // as TotalScore followed by seven zeros.
                    Send(GamePacketType.SetReady);
                    break;
                case GamePacketType.EndGame:
                    Send(GamePacketType.EndGame);
                    Send(GamePacketType.SyncScore, TotalScore, 0, 0, 0, 0, 0, 0, 0);
                    break;
            }
            // The line is logged after the reply is sent, so Log keeps the order in which the
            // game's packets arrived.
            Log.Add(line);
        }

        private void SendAvatar()
        {
            // A new random avatar is sent as a length and then the bytes, the same layout that
            // Read skips.
            sentAvatar = true;
            byte[] avatar = AvatarDescription.CreateRandom().Description;
            writer.Write((byte)GamePacketType.AvatarData);
            writer.Write(avatar.Length);
            writer.Write(avatar);
            Session.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }
    }
}
