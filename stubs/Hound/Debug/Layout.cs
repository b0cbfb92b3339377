// Replacement for Hound.Debug.Layout and Alignment: places a box inside the viewport.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Debug
{
    [Flags]
    public enum Alignment
    {
        None = 0,
        Left = 1,
        Right = 2,
        HorizontalCenter = 4,
        Top = 8,
        Bottom = 16,
        VerticalCenter = 32,
        TopLeft = Top | Left,
        TopRight = Top | Right,
        TopCenter = Top | HorizontalCenter,
        BottomLeft = Bottom | Left,
        BottomRight = Bottom | Right,
        BottomCenter = Bottom | HorizontalCenter,
        CenterLeft = VerticalCenter | Left,
        CenterRight = VerticalCenter | Right,
        Center = VerticalCenter | HorizontalCenter,
    }

    public class Layout
    {
        readonly Viewport viewport;

        public Layout(Viewport viewport)
        {
            this.viewport = viewport;
        }

        /// <summary>The top-left corner of a box of this size; margins are fractions of the viewport.</summary>
        public Vector2 Place(Vector2 size, float horizontalMargin, float verticalMargin, Alignment alignment)
        {
            float mx = viewport.Width * horizontalMargin;
            float my = viewport.Height * verticalMargin;
            float x = viewport.X + mx;
            float y = viewport.Y + my;
            if ((alignment & Alignment.Right) != 0)
                x = viewport.X + viewport.Width - mx - size.X;
            else if ((alignment & Alignment.HorizontalCenter) != 0)
                x = viewport.X + (viewport.Width - size.X) / 2;
            if ((alignment & Alignment.Bottom) != 0)
                y = viewport.Y + viewport.Height - my - size.Y;
            else if ((alignment & Alignment.VerticalCenter) != 0)
                y = viewport.Y + (viewport.Height - size.Y) / 2;
            return new Vector2(x, y);
        }
    }
}
