// Stand-in for XNA 3.1 AvatarBodyType, AvatarAnimationPreset and AvatarExpression (the values the game uses).
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBodyType
    {
        Female,
        Male
    }

    public enum AvatarAnimationPreset
    {
        Stand0,
        Clap,
        Celebrate,
        FemaleCry,
        MaleCry
    }

    // The face an animation shows at its current position; the stand-in keeps no features.
    public struct AvatarExpression
    {
    }
}
