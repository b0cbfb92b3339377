// Stand-in for XNA 3.1 NetworkSession: sessions live in this process, no address is used. Each
// NetworkSession object is one machine's view of a shared session; what another machine does (a
// gamer joins or leaves, a packet, the game starts or ends, the host leaves) reaches this view on its
// next Update, which raises the events. The game's machine uses the signed-in gamers of
// GamerServices; a test plays another machine through SimulateMachine (NetworkSession.TestHook.cs).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed partial class NetworkSession : IDisposable
    {
        public const int MaxSupportedGamers = 31;

        // Guards every session of the process; the game and a test may use them from two threads.
        internal static readonly object Sync = new object();
        private static readonly List<SessionCore> cores = new List<SessionCore>();   // every session with a machine in it
        private static SessionCore lastCreated;
        private static SessionCore offeredCore;
        private static SignedInGamer invitedGamer;

        internal readonly SessionCore Core;
        internal readonly string Machine;       // null: this game's machine
        private readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private readonly List<NetworkGamer> remoteGamers = new List<NetworkGamer>();
        private readonly Dictionary<GamerRecord, NetworkGamer> known = new Dictionary<GamerRecord, NetworkGamer>();
        private readonly List<Action> pending = new List<Action>();   // run, in order, by Update

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
        public event EventHandler<HostChangedEventArgs> HostChanged;

        // The machine that joins or creates, with its local gamers (gamertag, signed-in gamer or null).
        internal sealed class Joiner
        {
            public string Machine;
            public List<KeyValuePair<string, SignedInGamer>> Gamers = new List<KeyValuePair<string, SignedInGamer>>();
        }

        private NetworkSession(SessionCore core, string machine)
        {
            Core = core;
            Machine = machine;
            AllGamers = new GamerCollection<NetworkGamer>(allGamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(localGamers);
            RemoteGamers = new GamerCollection<NetworkGamer>(remoteGamers);
        }

        #region Creating, finding, joining

        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            if (maxGamers < 2 || maxGamers > MaxSupportedGamers)
                throw new ArgumentOutOfRangeException("maxGamers");
            if (privateGamerSlots < 0 || privateGamerSlots > maxGamers)
                throw new ArgumentOutOfRangeException("privateGamerSlots");
            // No network, Xbox LIVE or privilege check is made, so any session type is created for
            // any signed-in gamers; XNA throws when PlayerMatch or Ranked is used without a LIVE
            // profile that has the needed privilege.
            Joiner joiner = MakeJoiner(localGamers, maxGamers);
            lock (Sync)
            {
                SessionCore core = new SessionCore();
                core.Type = sessionType;
                core.MaxGamers = maxGamers;
                core.PrivateGamerSlots = privateGamerSlots;
                core.Properties = sessionProperties != null ? sessionProperties.Copy() : new NetworkSessionProperties();
                NetworkSession session = Attach(core, joiner, false);
                core.Host = core.Gamers[0];
                cores.Add(core);
                lastCreated = core;
                return session;
            }
        }

        // The sessions of the other machines of this process that have room for the local gamers.
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType,
            IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            if (sessionType == NetworkSessionType.Local)
                throw new ArgumentException("Local sessions cannot be found.", "sessionType");
            Joiner joiner = MakeJoiner(localGamers, 4);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            lock (Sync)
            {
                foreach (SessionCore core in cores)
                {
                    if (!core.Open || core.Type != sessionType || HasMachine(core, joiner.Machine)
                        || (core.State != NetworkSessionState.Lobby && !core.AllowJoinInProgress)
                        || core.OpenPublicSlots < joiner.Gamers.Count || !core.Properties.Matches(searchProperties))
                        continue;
                    found.Add(new AvailableNetworkSession(core, joiner));
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        // Joins with the local gamers that Find was given.
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            if (availableSession == null)
                throw new ArgumentNullException("availableSession");
            lock (Sync)
            {
                SessionCore core = availableSession.Core;
                CheckJoinable(core);
                if (core.OpenPublicSlots < availableSession.Joiner.Gamers.Count)
                    throw new NetworkSessionJoinException("The session is full.", NetworkSessionJoinError.SessionFull);
                return Attach(core, availableSession.Joiner, false);
            }
        }

        // Joins the session offered by the last game invite (Guide.ShowGameInvite), on a private slot
        // if one is open. The game's machine joins with the gamer who accepted the invite, or else with
        // the first signed-in gamers.
        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            if (maxLocalGamers < 1 || maxLocalGamers > 4)
                throw new ArgumentOutOfRangeException("maxLocalGamers");
            Joiner joiner;
            string machine = CurrentMachine;
            if (machine != null)
            {
                joiner = MakeJoiner(null, maxLocalGamers);
            }
            else
            {
                List<SignedInGamer> gamers = new List<SignedInGamer>();
                SignedInGamer invited = invitedGamer;
                if (invited != null && Gamer.SignedInGamers[invited.PlayerIndex] == invited)
                    gamers.Add(invited);
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamers.Count < maxLocalGamers && !gamers.Contains(gamer))
                        gamers.Add(gamer);
                }
                if (gamers.Count == 0)
                    throw new InvalidOperationException("No gamer is signed in.");
                joiner = MakeJoiner(gamers, maxLocalGamers);
            }
            lock (Sync)
            {
                SessionCore core = offeredCore;
                if (core == null)
                    throw new InvalidOperationException("No game invite has been accepted.");
                CheckJoinable(core);
                int count = joiner.Gamers.Count;
                bool privateSlot = core.OpenPrivateSlots >= count;
                if (!privateSlot && core.OpenPublicSlots < count)
                    throw new NetworkSessionJoinException("The session is full.", NetworkSessionJoinError.SessionFull);
                return Attach(core, joiner, privateSlot);
            }
        }

        private static void CheckJoinable(SessionCore core)
        {
            if (!core.Open)
                throw new NetworkSessionJoinException("The session was not found.", NetworkSessionJoinError.SessionNotFound);
            if (core.State != NetworkSessionState.Lobby && !core.AllowJoinInProgress)
                throw new NetworkSessionJoinException("The session is not joinable.", NetworkSessionJoinError.SessionNotJoinable);
        }

        private static bool HasMachine(SessionCore core, string machine)
        {
            foreach (NetworkSession view in core.Views)
            {
                if (view.Machine == machine)
                    return true;
            }
            return false;
        }

        // The calling machine with its local gamers: the given signed-in gamers on the game's machine,
        // the one simulated gamer on a test's machine.
        private static Joiner MakeJoiner(IEnumerable<SignedInGamer> localGamers, int max)
        {
            Joiner joiner = new Joiner();
            joiner.Machine = CurrentMachine;
            if (joiner.Machine != null)
            {
                joiner.Gamers.Add(new KeyValuePair<string, SignedInGamer>(joiner.Machine, null));
                return joiner;
            }
            if (localGamers == null)
                throw new ArgumentNullException("localGamers");
            foreach (SignedInGamer gamer in localGamers)
            {
                if (gamer == null)
                    throw new ArgumentNullException("localGamers", "A local gamer is null.");
                joiner.Gamers.Add(new KeyValuePair<string, SignedInGamer>(gamer.Gamertag, gamer));
            }
            if (joiner.Gamers.Count == 0 || joiner.Gamers.Count > 4 || joiner.Gamers.Count > max)
                throw new ArgumentOutOfRangeException("localGamers");
            return joiner;
        }

        // Adds the joiner's gamers to the session (under Sync): the other machines learn of them on
        // their next Update; the new view already holds everybody and raises GamerJoined for each.
        private static NetworkSession Attach(SessionCore core, Joiner joiner, bool privateSlot)
        {
            NetworkSession session = new NetworkSession(core, joiner.Machine);
            foreach (KeyValuePair<string, SignedInGamer> gamer in joiner.Gamers)
            {
                GamerRecord record = new GamerRecord();
                record.Id = core.NextId();
                record.Gamertag = gamer.Key;
                record.SignedInGamer = gamer.Value;
                record.Owner = session;
                record.InPrivateSlot = privateSlot;
                if (privateSlot)
                    core.PrivateUsed++;
                core.Gamers.Add(record);
                foreach (NetworkSession view in core.Views)
                    view.Queue(view.MakeGamerJoined(record));
            }
            core.Views.Add(session);
            foreach (GamerRecord record in core.Gamers)
            {
                NetworkGamer gamer = session.AddGamer(record);
                session.Queue(() => session.Raise(session.GamerJoined, new GamerJoinedEventArgs(gamer)));
            }
            return session;
        }

        #endregion

        #region Properties

        public GamerCollection<NetworkGamer> AllGamers { get; private set; }

        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        public NetworkGamer Host
        {
            get
            {
                NetworkGamer host;
                lock (Sync)
                    return Core.Host != null && known.TryGetValue(Core.Host, out host) ? host : null;
            }
        }

        public bool IsHost
        {
            get { return Core.Host != null && Core.Host.Owner == this; }
        }

        public bool IsEveryoneReady
        {
            get
            {
                foreach (NetworkGamer gamer in allGamers)
                {
                    if (!gamer.IsReady)
                        return false;
                }
                return allGamers.Count > 0;
            }
        }

        public NetworkSessionState SessionState
        {
            get { return Core.State; }
        }

        public NetworkSessionType SessionType
        {
            get { return Core.Type; }
        }

        public NetworkSessionProperties SessionProperties
        {
            get { return Core.Properties; }
        }

        public int MaxGamers
        {
            get { return Core.MaxGamers; }
            set
            {
                CheckHost();
                if (value < Math.Max(2, Core.Gamers.Count) || value > MaxSupportedGamers)
                    throw new ArgumentOutOfRangeException("value");
                Core.MaxGamers = value;
            }
        }

        public int PrivateGamerSlots
        {
            get { return Core.PrivateGamerSlots; }
            set
            {
                CheckHost();
                if (value < 0 || value > Core.MaxGamers)
                    throw new ArgumentOutOfRangeException("value");
                Core.PrivateGamerSlots = value;
            }
        }

        public bool AllowJoinInProgress
        {
            get { return Core.AllowJoinInProgress; }
            set { CheckHost(); Core.AllowJoinInProgress = value; }
        }

        // When the host leaves and this is on, the first remaining gamer becomes host (HostChanged);
        // otherwise the session ends for everybody (SessionEnded, HostEndedSession).
        public bool AllowHostMigration
        {
            get { return Core.AllowHostMigration; }
            set { CheckHost(); Core.AllowHostMigration = value; }
        }

        public bool IsDisposed { get; private set; }

        #endregion

        #region Methods

        public void StartGame()
        {
            CheckHost();
            lock (Sync)
            {
                if (Core.State != NetworkSessionState.Lobby)
                    throw new InvalidOperationException("The session is not in the lobby.");
                Core.State = NetworkSessionState.Playing;
                foreach (NetworkSession view in Core.Views)
                    view.Queue(() => view.Raise(view.GameStarted, new GameStartedEventArgs()));
            }
        }

        // Back to the lobby; every gamer is no longer ready.
        public void EndGame()
        {
            CheckHost();
            lock (Sync)
            {
                if (Core.State != NetworkSessionState.Playing)
                    throw new InvalidOperationException("The session is not playing.");
                Core.State = NetworkSessionState.Lobby;
                foreach (GamerRecord record in Core.Gamers)
                    record.IsReady = false;
                foreach (NetworkSession view in Core.Views)
                    view.Queue(() => view.Raise(view.GameEnded, new GameEndedEventArgs()));
            }
        }

        public void ResetReady()
        {
            CheckHost();
            lock (Sync)
            {
                if (Core.State != NetworkSessionState.Lobby)
                    throw new InvalidOperationException("The session is not in the lobby.");
                foreach (GamerRecord record in Core.Gamers)
                    record.IsReady = false;
            }
        }

        // Applies what the other machines did since the last Update: gamers joining and leaving,
        // packets (handed to the local gamers), state changes; raises their events in that order.
        public void Update()
        {
            CheckDisposed();
            List<Action> actions;
            lock (Sync)
            {
                actions = new List<Action>(pending);
                pending.Clear();
            }
            foreach (Action action in actions)
            {
                if (IsDisposed)
                    break;
                action();
            }
        }

        // This machine leaves: the others see its gamers leave, and the session ends for them when
        // the host leaves without host migration.
        public void Dispose()
        {
            lock (Sync)
            {
                if (IsDisposed)
                    return;
                Leave();
            }
        }

        #endregion

        #region Internals

        private void Leave()
        {
            IsDisposed = true;
            pending.Clear();
            foreach (NetworkGamer gamer in known.Values)
                gamer.IsDisposed = true;
            List<GamerRecord> leaving = Core.Gamers.FindAll(r => r.Owner == this);
            foreach (GamerRecord record in leaving)
            {
                Core.Gamers.Remove(record);
                if (record.InPrivateSlot)
                    Core.PrivateUsed--;
            }
            Core.Views.Remove(this);
            if (Core.Views.Count == 0)
            {
                Close(Core);
                cores.Remove(Core);
                return;
            }
            GamerRecord oldHost = Core.Host;
            bool hostLeft = leaving.Contains(oldHost);
            bool ends = hostLeft && !Core.AllowHostMigration;
            if (hostLeft && !ends)
                Core.Host = Core.Gamers[0];
            if (ends)
            {
                Core.State = NetworkSessionState.Ended;
                Close(Core);
            }
            GamerRecord newHost = Core.Host;
            foreach (NetworkSession view in Core.Views)
            {
                foreach (GamerRecord record in leaving)
                    view.Queue(view.MakeGamerLeft(record));
                if (ends)
                    view.Queue(() => view.Raise(view.SessionEnded, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession)));
                else if (hostLeft)
                    view.Queue(() => view.Raise(view.HostChanged, new HostChangedEventArgs(view.Known(oldHost), view.Known(newHost))));
            }
        }

        // The session can no longer be found, joined or accepted from an invite.
        private static void Close(SessionCore core)
        {
            core.Open = false;
            if (offeredCore == core)
                offeredCore = null;
            if (lastCreated == core)
                lastCreated = null;
        }

        /// <summary>
        /// SendDataOptions never reaches this point, so every packet is queued for each target view
        /// and delivered in send order on that view's next Update; in XNA a packet sent without
        /// Reliable can be lost, and one sent without InOrder can arrive out of order.
        /// </summary>
        internal void Send(LocalNetworkGamer sender, byte[] data, NetworkGamer recipient)
        {
            CheckDisposed();
            if (recipient != null && recipient.Session != this)
                throw new ArgumentException("The recipient is not a gamer of this session.", "recipient");
            lock (Sync)
            {
                foreach (NetworkSession view in Core.Views)
                {
                    if (recipient != null && recipient.Record.Owner != view)
                        continue;
                    GamerRecord from = sender.Record;
                    GamerRecord to = recipient != null ? recipient.Record : null;
                    view.Queue(() => view.Deliver(data, from, to));
                }
            }
        }

        private void Deliver(byte[] data, GamerRecord from, GamerRecord to)
        {
            NetworkGamer sender = Known(from);
            foreach (LocalNetworkGamer gamer in localGamers.ToArray())
            {
                if (to == null || gamer.Record == to)
                    gamer.Receive(data, sender);
            }
        }

        private Action MakeGamerJoined(GamerRecord record)
        {
            return () =>
            {
                NetworkGamer gamer = AddGamer(record);
                Raise(GamerJoined, new GamerJoinedEventArgs(gamer));
            };
        }

        private Action MakeGamerLeft(GamerRecord record)
        {
            return () =>
            {
                NetworkGamer gamer = Known(record);
                allGamers.Remove(gamer);
                remoteGamers.Remove(gamer);
                gamer.IsDisposed = true;
                Raise(GamerLeft, new GamerLeftEventArgs(gamer));
            };
        }

        private NetworkGamer AddGamer(GamerRecord record)
        {
            NetworkGamer gamer;
            if (record.Owner == this)
            {
                LocalNetworkGamer local = new LocalNetworkGamer(this, record);
                localGamers.Add(local);
                gamer = local;
            }
            else
            {
                gamer = new NetworkGamer(this, record);
                remoteGamers.Add(gamer);
            }
            allGamers.Add(gamer);
            lock (Sync)
                known[record] = gamer;
            return gamer;
        }

        // This view's object for a gamer of the session (made, outside the lists, if it has not
        // joined here yet).
        private NetworkGamer Known(GamerRecord record)
        {
            lock (Sync)
            {
                NetworkGamer gamer;
                if (!known.TryGetValue(record, out gamer))
                {
                    gamer = record.Owner == this ? new LocalNetworkGamer(this, record) : new NetworkGamer(this, record);
                    known[record] = gamer;
                }
                return gamer;
            }
        }

        private void Queue(Action action)
        {
            lock (Sync)
                pending.Add(action);
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
                handler(this, args);
        }

        private void CheckDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("NetworkSession");
        }

        private void CheckHost()
        {
            CheckDisposed();
            if (!IsHost)
                throw new InvalidOperationException("Only the host can do this.");
        }

        #endregion

        #region Stand-in hooks (the game loop, the Guide and StandIn.Reset call them)

        // Guide.ShowGameInvite: the session most recently created in this process is the one an
        // accepted invite joins.
        internal static void OfferInvite()
        {
            lock (Sync)
                offeredCore = lastCreated;
        }

        // Input line `invite P`: pad P's gamer (signed in first if nobody is) accepted an invite.
        internal static void ScriptInvite(PlayerIndex index)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[index];
            if (gamer == null)
            {
                Guide.ScriptSignIn(index);
                gamer = Gamer.SignedInGamers[index];
            }
            if (gamer == null)
                return;
            invitedGamer = gamer;
            StandIn.WriteLine("guide: invite accepted by " + gamer.Gamertag);
            EventHandler<InviteAcceptedEventArgs> handler = InviteAccepted;
            if (handler != null)
                handler(null, new InviteAcceptedEventArgs(gamer));
        }

        // Drops every session (their objects count as disposed), the offered invite and the
        // InviteAccepted handlers of an earlier game.
        internal static void Reset()
        {
            lock (Sync)
            {
                foreach (SessionCore core in cores.ToArray())
                {
                    foreach (NetworkSession view in core.Views.ToArray())
                        view.Leave();
                }
                cores.Clear();
                lastCreated = null;
                offeredCore = null;
                invitedGamer = null;
                InviteAccepted = null;
            }
        }

        #endregion
    }
}
