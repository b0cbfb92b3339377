// Replacement for Hound's image part descriptor (ImageNode.Parts): a texture, the rectangle of it to draw, and the origin.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.Sprite
{
    public class ImageParts
    {
        public ImageParts(Texture2D texture, Rectangle rectangle, Vector2 origin)
        {
            Texture = texture;
            Rectangle = rectangle;
            Origin = origin;
        }

        public Texture2D Texture { get; private set; }
        public Rectangle Rectangle { get; private set; }
        public Vector2 Origin { get; private set; }
    }
}
