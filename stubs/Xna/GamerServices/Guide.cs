// Stand-in for XNA 3.1 Guide: message boxes, the storage selector, sign-in, store and invite panes
// print "guide:" lines and are answered on the next Guide.Pump (the game loop calls it each frame),
// whose callbacks run there on the game thread. The store never sells: trial mode stays on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        private enum Kind { MessageBox, StorageSelector, SignIn, Pane }

        // One open Guide screen; it is also the IAsyncResult its Begin call returns.
        private sealed class Request : IAsyncResult
        {
            public Kind Kind;
            public string[] Buttons;
            public int FocusButton;
            public int PaneCount;
            public AsyncCallback Callback;
            public int? Button;
            public StorageDevice Device;
            private ManualResetEvent wait;

            public object AsyncState { get; set; }
            public bool IsCompleted { get; set; }
            public bool CompletedSynchronously { get { return false; } }

            public WaitHandle AsyncWaitHandle
            {
                get
                {
                    lock (this)
                    {
                        if (wait == null)
                            wait = new ManualResetEvent(IsCompleted);
                        return wait;
                    }
                }
            }

            public void SetCompleted()
            {
                lock (this)
                {
                    IsCompleted = true;
                    if (wait != null)
                        wait.Set();
                }
            }
        }

        private static readonly object sync = new object();
        // Screens shown and not yet answered, oldest first. A screen asked for while another is
        // open waits behind it (the real Guide would throw GuideAlreadyVisibleException).
        private static readonly List<Request> pending = new List<Request>();
        private static int? nextBoxButton;

        // True at start; only a test's own assignment sets it false.
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        public static bool IsVisible
        {
            get { lock (sync) return pending.Count > 0; }
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (paneCount < 1)
                throw new ArgumentOutOfRangeException("paneCount");
            Show(new Request { Kind = Kind.SignIn, PaneCount = paneCount },
                "guide: signin panes " + paneCount + (onlineOnly ? " online" : ""));
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Show(new Request { Kind = Kind.Pane }, "guide: marketplace " + Pad(player));
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            Show(new Request { Kind = Kind.Pane }, "guide: invite " + Pad(player));
            NetworkSession.OfferInvite();
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return BeginShowMessageBox(title, text, buttons, focusButton, icon, callback, state);
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            if (buttons == null)
                throw new ArgumentNullException("buttons");
            Request request = new Request
            {
                Kind = Kind.MessageBox,
                Buttons = buttons.ToArray(),
                FocusButton = focusButton,
                Callback = callback,
                AsyncState = state
            };
            Show(request, "guide: message \"" + OneLine(title) + "\" \"" + OneLine(text) + "\" ["
                + string.Join("|", request.Buttons.Select(OneLine)) + "]");
            return request;
        }

        // The chosen button, or null when the box was cancelled.
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return Finish(result, Kind.MessageBox).Button;
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            Request request = new Request { Kind = Kind.StorageSelector, Callback = callback, AsyncState = state };
            Show(request, "guide: storage selector " + Pad(player));
            return request;
        }

        // The chosen device, or null when the selector was cancelled.
        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return Finish(result, Kind.StorageSelector).Device;
        }

        // Answers every screen shown before this call; callbacks and sign-in events run here.
        internal static void Pump()
        {
            Request[] due;
            lock (sync)
                due = pending.ToArray();
            foreach (Request request in due)
                Complete(request);
        }

        internal static void ScriptSignIn(PlayerIndex player)
        {
            SignedInGamer.SignIn(player);
        }

        internal static void ScriptSignOut(PlayerIndex player)
        {
            SignedInGamer.SignOut(player);
        }

        // The answer of the next message box (a number that names no button cancels it) or storage
        // selector (above 0 cancels it).
        internal static void ScriptNextBoxButton(int button)
        {
            lock (sync)
                nextBoxButton = button;
        }

        internal static void Reset()
        {
            lock (sync)
            {
                pending.Clear();
                nextBoxButton = null;
            }
            SignedInGamer.Reset();
            AvatarDescription.Reset();
        }

        private static void Show(Request request, string line)
        {
            lock (sync)
                pending.Add(request);
            StandIn.WriteLine(line);
        }

        private static void Complete(Request request)
        {
            lock (sync)
            {
                if (!pending.Remove(request))
                    return;
            }
            switch (request.Kind)
            {
                case Kind.MessageBox:
                    int button = TakeBoxButton() ?? request.FocusButton;
                    if (button >= 0 && button < request.Buttons.Length)
                    {
                        request.Button = button;
                        StandIn.WriteLine("guide: answer " + button + " \"" + OneLine(request.Buttons[button]) + "\"");
                    }
                    else
                    {
                        StandIn.WriteLine("guide: answer cancel");
                    }
                    break;
                case Kind.StorageSelector:
                    // The selector picks the device unless the next box answer (a `box N` line) is
                    // above 0: then it is cancelled and EndShowStorageDeviceSelector gives null.
                    int? answer = TakeBoxButton();
                    if (answer.HasValue && answer.Value > 0)
                    {
                        StandIn.WriteLine("guide: storage cancelled");
                    }
                    else
                    {
                        request.Device = new StorageDevice(StandIn.StorageFolder);
                        StandIn.WriteLine("guide: storage chosen");
                    }
                    break;
                case Kind.SignIn:
                    // Each plugged pad without a profile signs in, pad order, up to the panes shown.
                    int signedIn = 0;
                    for (PlayerIndex pad = PlayerIndex.One; pad <= PlayerIndex.Four && signedIn < request.PaneCount; pad++)
                    {
                        if (Gamer.SignedInGamers[pad] == null && GamePad.GetState(pad).IsConnected)
                        {
                            SignedInGamer.SignIn(pad);
                            signedIn++;
                        }
                    }
                    break;
            }
            request.SetCompleted();
            if (request.Callback != null)
                request.Callback(request);
        }

        private static Request Finish(IAsyncResult result, Kind kind)
        {
            Request request = result as Request;
            if (request == null || request.Kind != kind)
                throw new ArgumentException("The result does not come from this Guide call.", "result");
            // Ended before the next Pump: it is answered now.
            if (!request.IsCompleted)
                Complete(request);
            return request;
        }

        private static int? TakeBoxButton()
        {
            lock (sync)
            {
                int? button = nextBoxButton;
                nextBoxButton = null;
                return button;
            }
        }

        private static int Pad(PlayerIndex player)
        {
            return (int)player + 1;
        }

        // Keeps an output line on one line: line breaks are written as \n.
        private static string OneLine(string text)
        {
            return (text ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }
    }
}
