namespace Abi_2_Library.Credit
{
    /// <summary>
    /// A panel of the credit stage's chart: its place along the field, its angle around it and its colour.
    /// </summary>
    public class CreditSepDefinition
    {
        public float position;
        /// <summary>Angle around the field, in degrees.</summary>
        public float angle;
        public CreditStageColorType color;
    }
}
