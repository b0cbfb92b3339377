// Stand-in for XNA 3.1 MessageBoxIcon: the icon of a Guide message box.
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }
}
