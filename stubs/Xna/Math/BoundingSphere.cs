// Stand-in for XNA 3.1 BoundingSphere: a centre and radius; tests computed for real.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct BoundingSphere : IEquatable<BoundingSphere>
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }

        public float? Intersects(Ray ray) => ray.Intersects(this);

        public bool Intersects(BoundingSphere sphere)
        {
            float r = Radius + sphere.Radius;
            return Vector3.DistanceSquared(Center, sphere.Center) <= r * r;
        }

        public BoundingSphere Transform(Matrix matrix)
        {
            float sx = matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12 + matrix.M13 * matrix.M13;
            float sy = matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22 + matrix.M23 * matrix.M23;
            float sz = matrix.M31 * matrix.M31 + matrix.M32 * matrix.M32 + matrix.M33 * matrix.M33;
            // The radius scales by the longest row. With scale (1, 3, 2), a radius of 2 becomes 6,
            // while a rotation alone leaves it unchanged.
            return new BoundingSphere(Vector3.Transform(Center, matrix), Radius * MathF.Sqrt(MathF.Max(sx, MathF.Max(sy, sz))));
        }

        public static bool operator ==(BoundingSphere a, BoundingSphere b) => a.Center == b.Center && a.Radius == b.Radius;
        public static bool operator !=(BoundingSphere a, BoundingSphere b) => !(a == b);

        public bool Equals(BoundingSphere other) => this == other;
        public override bool Equals(object obj) => obj is BoundingSphere s && this == s;
        public override int GetHashCode() => HashCode.Combine(Center, Radius);
        public override string ToString() => "{Center:" + Center + " Radius:" + Radius + "}";
    }
}
