// Stand-in for XNA 3.1 Viewport: the drawing rectangle; Project/Unproject compute for real.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }

        public float AspectRatio
        {
            get { return Width == 0 || Height == 0 ? 0f : (float)Width / Height; }
        }

        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix m = world * view * projection;
            Vector3 v = Vector3.Transform(source, m);
            float w = source.X * m.M14 + source.Y * m.M24 + source.Z * m.M34 + m.M44;
            if (Math.Abs(w - 1f) > float.Epsilon)
                v = v / w;
            v.X = (v.X + 1f) * 0.5f * Width + X;
            v.Y = (1f - v.Y) * 0.5f * Height + Y;
            v.Z = v.Z * (MaxDepth - MinDepth) + MinDepth;
            return v;
        }

        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix m = Matrix.Invert(world * view * projection);
            // A zero Width or Height, or equal depths, divides by zero in float and gives infinity
            // or NaN, not an exception.
            source.X = (source.X - X) / Width * 2f - 1f;
            source.Y = -((source.Y - Y) / Height * 2f - 1f);
            source.Z = (source.Z - MinDepth) / (MaxDepth - MinDepth);
            Vector3 v = Vector3.Transform(source, m);
            float w = source.X * m.M14 + source.Y * m.M24 + source.Z * m.M34 + m.M44;
            if (Math.Abs(w - 1f) > float.Epsilon)
                v = v / w;
            return v;
        }
    }
}
