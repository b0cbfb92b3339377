// Stand-in plumbing (no XNA counterpart): the calls the core makes into the other parts of the stand-in.
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace Microsoft.Xna.Framework
{
    internal static class Hooks
    {
        internal static void ResetOthers()
        {
            Guide.Reset();
            NetworkSession.Reset();
            ScreenLog.Reset();
        }

        internal static void SignIn(PlayerIndex index) { Guide.ScriptSignIn(index); }

        internal static void SignOut(PlayerIndex index) { Guide.ScriptSignOut(index); }

        internal static void NextBoxButton(int button) { Guide.ScriptNextBoxButton(button); }

        internal static void Invite(PlayerIndex index) { NetworkSession.ScriptInvite(index); }

        internal static void PrintScreen() { ScreenLog.Print(); }

        internal static void PumpGuide() { Guide.Pump(); }

        internal static void BeginFrame() { ScreenLog.BeginFrame(); }
    }
}
