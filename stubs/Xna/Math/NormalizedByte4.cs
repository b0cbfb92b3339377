// Stand-in for XNA 3.1 PackedVector.NormalizedByte4: four signed components in -1..1, 8 bits each (X lowest).
using System;

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    /// <summary>
    /// XNA's NormalizedByte4 implements IPackedVector&lt;uint&gt;. This stub implements no
    /// packed-vector interface.
    /// </summary>
    [Serializable]
    public struct NormalizedByte4 : IEquatable<NormalizedByte4>
    {
        private uint packedValue;

        public NormalizedByte4(float x, float y, float z, float w)
        {
            packedValue = Pack(x) | (Pack(y) << 8) | (Pack(z) << 16) | (Pack(w) << 24);
        }

        public NormalizedByte4(Vector4 vector) : this(vector.X, vector.Y, vector.Z, vector.W) { }

        public uint PackedValue { get => packedValue; set => packedValue = value; }

        public Vector4 ToVector4() => new Vector4(Unpack(0), Unpack(8), Unpack(16), Unpack(24));

        public static bool operator ==(NormalizedByte4 a, NormalizedByte4 b) => a.packedValue == b.packedValue;
        public static bool operator !=(NormalizedByte4 a, NormalizedByte4 b) => a.packedValue != b.packedValue;

        public bool Equals(NormalizedByte4 other) => packedValue == other.packedValue;
        public override bool Equals(object obj) => obj is NormalizedByte4 n && packedValue == n.packedValue;
        public override int GetHashCode() => packedValue.GetHashCode();
        public override string ToString() => packedValue.ToString("X8");

        private static uint Pack(float value) => (uint)(byte)(sbyte)MathF.Round(Math.Clamp(value, -1f, 1f) * 127f);
        private float Unpack(int shift) => Math.Max((sbyte)(byte)(packedValue >> shift) / 127f, -1f);
    }
}
