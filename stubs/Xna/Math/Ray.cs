// Stand-in for XNA 3.1 Ray: a start point and direction; intersections computed for real.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Ray : IEquatable<Ray>
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction) { Position = position; Direction = direction; }

        /// <summary>Distance along the ray to the plane (in units of Direction), or null if parallel or behind.</summary>
        public float? Intersects(Plane plane)
        {
            float den = Vector3.Dot(plane.Normal, Direction);
            if (MathF.Abs(den) < 1e-5f) return null;
            float t = (-plane.D - Vector3.Dot(plane.Normal, Position)) / den;
            if (t < 0f)
            {
                if (t < -1e-5f) return null;
                t = 0f;
            }
            return t;
        }

        /// <summary>Distance to the sphere's surface (0 when starting inside), or null; Direction is taken as unit length.</summary>
        public float? Intersects(BoundingSphere sphere)
        {
            Vector3 toCenter = sphere.Center - Position;
            float distSq = toCenter.LengthSquared();
            float radiusSq = sphere.Radius * sphere.Radius;
            if (distSq <= radiusSq) return 0f;
            float along = Vector3.Dot(toCenter, Direction);
            if (along < 0f) return null;
            float perpSq = distSq - along * along;
            if (perpSq > radiusSq) return null;
            return along - MathF.Sqrt(radiusSq - perpSq);
        }

        public static bool operator ==(Ray a, Ray b) => a.Position == b.Position && a.Direction == b.Direction;
        public static bool operator !=(Ray a, Ray b) => !(a == b);

        public bool Equals(Ray other) => this == other;
        public override bool Equals(object obj) => obj is Ray r && this == r;
        public override int GetHashCode() => HashCode.Combine(Position, Direction);
        public override string ToString() => "{Position:" + Position + " Direction:" + Direction + "}";
    }
}
