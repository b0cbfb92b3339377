// Stand-in for XNA 3.1 Vector4: a four-component vector, computed for real (row-vector conventions).
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Vector4 : IEquatable<Vector4>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Vector4(float value) { X = value; Y = value; Z = value; W = value; }
        public Vector4(Vector2 value, float z, float w) { X = value.X; Y = value.Y; Z = z; W = w; }
        public Vector4(Vector3 value, float w) { X = value.X; Y = value.Y; Z = value.Z; W = w; }

        public static Vector4 Zero => new Vector4(0f);
        public static Vector4 One => new Vector4(1f);
        public static Vector4 UnitX => new Vector4(1f, 0f, 0f, 0f);
        public static Vector4 UnitY => new Vector4(0f, 1f, 0f, 0f);
        public static Vector4 UnitZ => new Vector4(0f, 0f, 1f, 0f);
        public static Vector4 UnitW => new Vector4(0f, 0f, 0f, 1f);

        public float Length() => MathF.Sqrt(LengthSquared());
        public float LengthSquared() => X * X + Y * Y + Z * Z + W * W;

        public void Normalize()
        {
            float inv = 1f / Length();
            X *= inv; Y *= inv; Z *= inv; W *= inv;
        }

        public static Vector4 Normalize(Vector4 value) { value.Normalize(); return value; }
        public static float Dot(Vector4 a, Vector4 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
        public static Vector4 Min(Vector4 a, Vector4 b) =>
            new Vector4(MathF.Min(a.X, b.X), MathF.Min(a.Y, b.Y), MathF.Min(a.Z, b.Z), MathF.Min(a.W, b.W));
        public static Vector4 Max(Vector4 a, Vector4 b) =>
            new Vector4(MathF.Max(a.X, b.X), MathF.Max(a.Y, b.Y), MathF.Max(a.Z, b.Z), MathF.Max(a.W, b.W));
        public static Vector4 Clamp(Vector4 v, Vector4 min, Vector4 max) => Min(Max(v, min), max);
        public static Vector4 Lerp(Vector4 a, Vector4 b, float amount) => new Vector4(
            a.X + (b.X - a.X) * amount, a.Y + (b.Y - a.Y) * amount,
            a.Z + (b.Z - a.Z) * amount, a.W + (b.W - a.W) * amount);

        /// <summary>(v, 1) * m.</summary>
        public static Vector4 Transform(Vector3 v, Matrix m) => Transform(new Vector4(v, 1f), m);
        /// <summary>(v, 0, 1) * m.</summary>
        public static Vector4 Transform(Vector2 v, Matrix m) => Transform(new Vector4(v, 0f, 1f), m);
        public static Vector4 Transform(Vector4 v, Matrix m) => new Vector4(
            v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + v.W * m.M41,
            v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + v.W * m.M42,
            v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + v.W * m.M43,
            v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + v.W * m.M44);

        public static Vector4 operator -(Vector4 v) => new Vector4(-v.X, -v.Y, -v.Z, -v.W);
        public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
        public static Vector4 operator *(Vector4 a, Vector4 b) => new Vector4(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
        public static Vector4 operator *(Vector4 v, float s) => new Vector4(v.X * s, v.Y * s, v.Z * s, v.W * s);
        public static Vector4 operator *(float s, Vector4 v) => v * s;
        public static Vector4 operator /(Vector4 a, Vector4 b) => new Vector4(a.X / b.X, a.Y / b.Y, a.Z / b.Z, a.W / b.W);
        public static Vector4 operator /(Vector4 v, float d) => new Vector4(v.X / d, v.Y / d, v.Z / d, v.W / d);
        public static bool operator ==(Vector4 a, Vector4 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);

        public bool Equals(Vector4 other) => this == other;
        public override bool Equals(object obj) => obj is Vector4 v && this == v;
        /// <summary>
        /// HashCode.Combine is seeded once per process, so these hash values change from one run to
        /// the next; in XNA the hash is the sum of the four components' own hashes and stays the
        /// same across runs.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
        public override string ToString() => "{X:" + X + " Y:" + Y + " Z:" + Z + " W:" + W + "}";
    }
}
