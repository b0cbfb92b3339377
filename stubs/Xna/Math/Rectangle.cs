// Stand-in for XNA 3.1 Rectangle: integer X, Y, Width, Height; tests computed for real.
using System;
using System.Xml.Serialization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        public static Rectangle Empty => new Rectangle();

        public int Left => X;
        public int Right => X + Width;
        public int Top => Y;
        public int Bottom => Y + Height;
        public Point Center => new Point(X + Width / 2, Y + Height / 2);
        public bool IsEmpty => X == 0 && Y == 0 && Width == 0 && Height == 0;
        [XmlIgnore] public Point Location { get => new Point(X, Y); set { X = value.X; Y = value.Y; } }

        public bool Contains(int x, int y) => X <= x && x < X + Width && Y <= y && y < Y + Height;
        public bool Contains(Point value) => Contains(value.X, value.Y);
        public bool Contains(Rectangle value) =>
            X <= value.X && value.X + value.Width <= X + Width && Y <= value.Y && value.Y + value.Height <= Y + Height;
        public bool Intersects(Rectangle value) =>
            value.X < X + Width && X < value.X + value.Width && value.Y < Y + Height && Y < value.Y + value.Height;

        public void Offset(int offsetX, int offsetY) { X += offsetX; Y += offsetY; }
        public void Offset(Point amount) { X += amount.X; Y += amount.Y; }
        public void Inflate(int horizontalAmount, int verticalAmount)
        {
            X -= horizontalAmount; Y -= verticalAmount;
            Width += horizontalAmount * 2; Height += verticalAmount * 2;
        }

        public static Rectangle Intersect(Rectangle a, Rectangle b)
        {
            int left = Math.Max(a.X, b.X), top = Math.Max(a.Y, b.Y);
            int right = Math.Min(a.Right, b.Right), bottom = Math.Min(a.Bottom, b.Bottom);
            return right > left && bottom > top ? new Rectangle(left, top, right - left, bottom - top) : Empty;
        }

        public static Rectangle Union(Rectangle a, Rectangle b)
        {
            int left = Math.Min(a.X, b.X), top = Math.Min(a.Y, b.Y);
            return new Rectangle(left, top, Math.Max(a.Right, b.Right) - left, Math.Max(a.Bottom, b.Bottom) - top);
        }

        public static bool operator ==(Rectangle a, Rectangle b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);

        public bool Equals(Rectangle other) => this == other;
        public override bool Equals(object obj) => obj is Rectangle r && this == r;
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public override string ToString() => "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}";
    }
}
