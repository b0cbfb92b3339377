// Stand-in for XNA 3.1 Plane: Normal . p + D = 0, computed for real.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d) { Normal = normal; D = d; }
        public Plane(float a, float b, float c, float d) { Normal = new Vector3(a, b, c); D = d; }
        public Plane(Vector4 value) { Normal = new Vector3(value.X, value.Y, value.Z); D = value.W; }

        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            Normal = Vector3.Normalize(Vector3.Cross(point2 - point1, point3 - point1));
            D = -Vector3.Dot(Normal, point1);
        }

        public float Dot(Vector4 value) => Normal.X * value.X + Normal.Y * value.Y + Normal.Z * value.Z + D * value.W;
        public float DotCoordinate(Vector3 value) => Vector3.Dot(Normal, value) + D;
        public float DotNormal(Vector3 value) => Vector3.Dot(Normal, value);

        public void Normalize()
        {
            float inv = 1f / Normal.Length();
            Normal *= inv;
            D *= inv;
        }

        public static Plane Normalize(Plane value) { value.Normalize(); return value; }

        public float? Intersects(Ray ray) => ray.Intersects(this);

        public static bool operator ==(Plane a, Plane b) => a.Normal == b.Normal && a.D == b.D;
        public static bool operator !=(Plane a, Plane b) => !(a == b);

        public bool Equals(Plane other) => this == other;
        public override bool Equals(object obj) => obj is Plane p && this == p;
        public override int GetHashCode() => HashCode.Combine(Normal, D);
        public override string ToString() => "{Normal:" + Normal + " D:" + D + "}";
    }
}
