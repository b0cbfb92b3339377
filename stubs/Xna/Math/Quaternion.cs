// Stand-in for XNA 3.1 Quaternion: rotations computed for real, with System.Numerics.Quaternion
// (same conventions) doing the work.
using System;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Quaternion(Vector3 vectorPart, float scalarPart) { X = vectorPart.X; Y = vectorPart.Y; Z = vectorPart.Z; W = scalarPart; }

        public static Quaternion Identity => new Quaternion(0, 0, 0, 1);

        internal N.Quaternion ToNumerics() => new N.Quaternion(X, Y, Z, W);
        internal static Quaternion FromNumerics(N.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);

        public float Length() => MathF.Sqrt(LengthSquared());
        public float LengthSquared() => X * X + Y * Y + Z * Z + W * W;

        public void Normalize()
        {
            float inv = 1f / Length();
            X *= inv; Y *= inv; Z *= inv; W *= inv;
        }

        public void Conjugate() { X = -X; Y = -Y; Z = -Z; }

        public static Quaternion Normalize(Quaternion q) { q.Normalize(); return q; }
        public static Quaternion Conjugate(Quaternion q) { q.Conjugate(); return q; }
        public static Quaternion Inverse(Quaternion q) => FromNumerics(N.Quaternion.Inverse(q.ToNumerics()));
        public static float Dot(Quaternion a, Quaternion b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float s = MathF.Sin(angle * 0.5f);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, MathF.Cos(angle * 0.5f));
        }

        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll) =>
            FromNumerics(N.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));

        public static Quaternion CreateFromRotationMatrix(Matrix matrix) =>
            FromNumerics(N.Quaternion.CreateFromRotationMatrix(matrix.ToNumerics()));
        public static void CreateFromRotationMatrix(ref Matrix matrix, out Quaternion result) { result = CreateFromRotationMatrix(matrix); }

        /// <summary>Blend along the shorter arc, normalised (as XNA).</summary>
        public static Quaternion Lerp(Quaternion a, Quaternion b, float amount) =>
            FromNumerics(N.Quaternion.Lerp(a.ToNumerics(), b.ToNumerics(), amount));
        public static Quaternion Slerp(Quaternion a, Quaternion b, float amount) =>
            FromNumerics(N.Quaternion.Slerp(a.ToNumerics(), b.ToNumerics(), amount));

        /// <summary>Rotation a followed by rotation b (that is b * a).</summary>
        public static Quaternion Concatenate(Quaternion a, Quaternion b) => b * a;
        public static Quaternion Multiply(Quaternion a, Quaternion b) => a * b;

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
            a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
            a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
        public static Quaternion operator *(Quaternion q, float s) => new Quaternion(q.X * s, q.Y * s, q.Z * s, q.W * s);
        public static Quaternion operator +(Quaternion a, Quaternion b) => new Quaternion(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        public static Quaternion operator -(Quaternion a, Quaternion b) => new Quaternion(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
        public static Quaternion operator -(Quaternion q) => new Quaternion(-q.X, -q.Y, -q.Z, -q.W);
        public static bool operator ==(Quaternion a, Quaternion b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public bool Equals(Quaternion other) => this == other;
        public override bool Equals(object obj) => obj is Quaternion q && this == q;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
        public override string ToString() => "{X:" + X + " Y:" + Y + " Z:" + Z + " W:" + W + "}";
    }
}
