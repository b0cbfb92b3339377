namespace Abi_2_Library.Stage
{
    /// <summary>
    /// The shape of a stage's wire field (a struct: the field nodes each change their own copy).
    /// </summary>
    public struct FieldCreationParameters
    {
        /// <summary>Distance between two rings along the field.</summary>
        public float RingInterval;
        public int BoneInterval;
        public int LineSegment;
        public int RingSegment;
        public int LineSkipIntervar;
        public int RingSkipInterval;
    }
}
