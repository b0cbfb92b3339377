namespace Abi_2_Library.Stage
{
    /// <summary>
    /// A score panel of the stage: its ring along the field, its quarter around it, its colour and its
    /// state.
    /// </summary>
    public class ScoreDefinition
    {
        /// <summary>Ring number along the field (depth = ring x RingInterval).</summary>
        public int ring;
        /// <summary>Quarter turn around the field (angle = angle x 90 degrees).</summary>
        public int angle;
        public StageColorType color;

        public bool IsEnable;
        public bool IsErase;
        public bool IsVisible;
    }
}
