namespace Abi_2_Library.Stage
{
    /// <summary>
    /// A panel of a stage's chart: its place along the field, its angle around it and its colour.
    /// </summary>
    public class SepDefinition
    {
        /// <summary>Distance along the field (ring = position / RingInterval).</summary>
        public float position;
        /// <summary>Angle around the field, in degrees.</summary>
        public float angle;
        public StageColorType color;
    }
}
