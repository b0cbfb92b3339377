// Stand-in for XNA 3.1 Color (namespace Graphics, as in 3.1): 8-bit RGBA packed as A8R8G8B8; computed for real.
using System;
using System.Xml.Serialization;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// XNA's Color implements IPackedVector&lt;uint&gt; and names many more colors. This stub
    /// implements neither that interface nor any colors beyond the ten below.
    /// </summary>
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private uint packedValue;

        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) { packedValue = Pack(r, g, b, a); }
        public Color(float r, float g, float b) : this(ToByte(r), ToByte(g), ToByte(b), 255) { }
        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }
        public Color(Vector3 vector) : this(vector.X, vector.Y, vector.Z) { }
        public Color(Vector4 vector) : this(vector.X, vector.Y, vector.Z, vector.W) { }
        public Color(Color rgb, byte a) : this(rgb.R, rgb.G, rgb.B, a) { }
        public Color(Color rgb, float a) : this(rgb.R, rgb.G, rgb.B, ToByte(a)) { }

        // R, G, B, A are what XmlSerializer reads and writes; PackedValue is left out of XML.
        public byte R { get => (byte)(packedValue >> 16); set => packedValue = (packedValue & 0xFF00FFFFu) | ((uint)value << 16); }
        public byte G { get => (byte)(packedValue >> 8); set => packedValue = (packedValue & 0xFFFF00FFu) | ((uint)value << 8); }
        public byte B { get => (byte)packedValue; set => packedValue = (packedValue & 0xFFFFFF00u) | value; }
        public byte A { get => (byte)(packedValue >> 24); set => packedValue = (packedValue & 0x00FFFFFFu) | ((uint)value << 24); }
        [XmlIgnore] public uint PackedValue { get => packedValue; set => packedValue = value; }

        public Vector3 ToVector3() => new Vector3(R / 255f, G / 255f, B / 255f);
        public Vector4 ToVector4() => new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);

        public static Color Lerp(Color value1, Color value2, float amount) =>
            new Color(Vector4.Lerp(value1.ToVector4(), value2.ToVector4(), amount));

        public static Color TransparentBlack => new Color(0, 0, 0, 0);
        public static Color TransparentWhite => new Color(255, 255, 255, 0);
        public static Color Black => new Color(0, 0, 0, 255);
        public static Color White => new Color(255, 255, 255, 255);
        public static Color Red => new Color(255, 0, 0, 255);
        public static Color Green => new Color(0, 128, 0, 255);
        public static Color Blue => new Color(0, 0, 255, 255);
        public static Color DarkRed => new Color(139, 0, 0, 255);
        public static Color Yellow => new Color(255, 255, 0, 255);
        public static Color YellowGreen => new Color(154, 205, 50, 255);

        public static bool operator ==(Color a, Color b) => a.packedValue == b.packedValue;
        public static bool operator !=(Color a, Color b) => a.packedValue != b.packedValue;

        public bool Equals(Color other) => packedValue == other.packedValue;
        public override bool Equals(object obj) => obj is Color c && packedValue == c.packedValue;
        public override int GetHashCode() => packedValue.GetHashCode();
        public override string ToString() => "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}";

        private static uint Pack(byte r, byte g, byte b, byte a) => ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b;
        private static byte ToByte(float value) => (byte)MathF.Round(Math.Clamp(value, 0f, 1f) * 255f);
    }
}
