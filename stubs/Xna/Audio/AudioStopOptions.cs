// Stand-in for XNA 3.1 AudioStopOptions: how a cue or category stops.
namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        AsAuthored,
        Immediate
    }
}
