// Replacement helper for Hound's sprite drawing: a node's position, rotation, scale, colour and visibility, composed down the tree.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.Sprite
{
    internal struct SpriteTransform
    {
        public Vector2 Position;
        public float Rotation;
        public Vector2 Scale;
        public Color Color;
        public bool Visible;

        public SpriteTransform(Vector2 position, float rotation, Vector2 scale, Color color, bool visible)
        {
            Position = position;
            Rotation = rotation;
            Scale = scale;
            Color = color;
            Visible = visible;
        }

        public static SpriteTransform Identity
        {
            get { return new SpriteTransform(Vector2.Zero, 0f, Vector2.One, Color.White, true); }
        }

        // The child's values placed in this (parent) space; colours multiply.
        public SpriteTransform Combine(SpriteTransform child)
        {
            float cos = (float)Math.Cos(Rotation);
            float sin = (float)Math.Sin(Rotation);
            Vector2 p = child.Position * Scale;
            Vector2 rotated = new Vector2(p.X * cos - p.Y * sin, p.X * sin + p.Y * cos);
            return new SpriteTransform(Position + rotated, Rotation + child.Rotation, Scale * child.Scale,
                Multiply(Color, child.Color), Visible && child.Visible);
        }

        public static Color Multiply(Color a, Color b)
        {
            return new Color((byte)(a.R * b.R / 255), (byte)(a.G * b.G / 255), (byte)(a.B * b.B / 255), (byte)(a.A * b.A / 255));
        }
    }
}
