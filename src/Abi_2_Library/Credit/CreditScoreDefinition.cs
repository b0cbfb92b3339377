namespace Abi_2_Library.Credit
{
    /// <summary>
    /// A credit string: its text key (may be empty) and its background colour (a BACK_* colour).
    /// </summary>
    public class CreditScoreDefinition
    {
        public string String;
        public CreditStageColorType color;
    }
}
