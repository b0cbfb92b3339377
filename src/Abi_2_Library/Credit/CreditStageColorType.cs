namespace Abi_2_Library.Credit
{
    /// <summary>Panel colours (Red..Yellow index four-slot tables) and, BACK_*, the text backgrounds of the credit strings.</summary>
    public enum CreditStageColorType
    {
        Red,
        Green,
        Blue,
        Yellow,
        Black,
        White,
        BACK_BERGUNDI,
        BACK_GREEN,
        BACK_BLUE,
        BACK_YELLOW,
        BACK_BLACK,
        BACK_WHITE,
    }
}
