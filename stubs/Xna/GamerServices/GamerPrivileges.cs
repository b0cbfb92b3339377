// Stand-in for XNA 3.1 GamerPrivileges: every stand-in profile is allowed everything.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowOnlineSessions { get { return true; } }
    }
}
