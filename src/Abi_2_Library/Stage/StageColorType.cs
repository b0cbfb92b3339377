namespace Abi_2_Library.Stage
{
    /// <summary>
    /// The colours of a stage's panels (Red, Blue, Green, Yellow index the colour tables) and of the
    /// players.
    /// </summary>
    public enum StageColorType
    {
        Red,
        Blue,
        Green,
        Yellow,
        White,
        Player,
        Enemy,
        RED = Red,
    }
}
