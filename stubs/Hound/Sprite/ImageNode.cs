// Replacement for Hound's ImageNode: a sprite node that draws a texture part (Parts, or else Texture and SourceRectangle) through the XNA SpriteBatch.
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.Sprite
{
    public class ImageNode : Node
    {
        // The picture: set from the XML texture and source rectangle on load; other nodes' Parts
        // may be assigned to change it. When null, Texture/SourceRectangle/Origin are drawn.
        [XmlIgnore]
        public ImageParts Parts { get; set; }

        [XmlIgnore]
        public Texture2D Texture { get; set; }

        // Empty means the whole texture.
        [XmlIgnore]
        public Rectangle SourceRectangle { get; set; }

        [XmlIgnore]
        public Vector2 Origin { get; set; }

        // XML forms: texture asset name, source rectangle and origin.
        [XmlAttribute("Texture")]
        public string TextureName { get; set; }

        [XmlAttribute]
        public int SourceX { get { return SourceRectangle.X; } set { Rectangle r = SourceRectangle; r.X = value; SourceRectangle = r; } }

        [XmlAttribute]
        public int SourceY { get { return SourceRectangle.Y; } set { Rectangle r = SourceRectangle; r.Y = value; SourceRectangle = r; } }

        [XmlAttribute]
        public int SourceWidth { get { return SourceRectangle.Width; } set { Rectangle r = SourceRectangle; r.Width = value; SourceRectangle = r; } }

        [XmlAttribute]
        public int SourceHeight { get { return SourceRectangle.Height; } set { Rectangle r = SourceRectangle; r.Height = value; SourceRectangle = r; } }

        [XmlAttribute]
        public float OriginX { get { return Origin.X; } set { Origin = new Vector2(value, Origin.Y); } }

        [XmlAttribute]
        public float OriginY { get { return Origin.Y; } set { Origin = new Vector2(Origin.X, value); } }

        internal override void Load(ContentManager content)
        {
            if (!string.IsNullOrEmpty(TextureName))
            {
                Texture = content.Load<Texture2D>(TextureName);
                Parts = new ImageParts(Texture, Source(Texture, SourceRectangle), Origin);
            }
            base.Load(content);
        }

        internal override void DrawSelf(SpriteBatch spriteBatch, SpriteTransform world)
        {
            Texture2D texture = Parts != null ? Parts.Texture : Texture;
            if (texture == null || world.Color.A == 0)
                return;
            Rectangle source = Parts != null ? Parts.Rectangle : Source(texture, SourceRectangle);
            Vector2 origin = Parts != null ? Parts.Origin : Origin;
            spriteBatch.Draw(texture, world.Position, source, world.Color, world.Rotation, origin, world.Scale,
                SpriteEffects.None, 0f);
        }

        static Rectangle Source(Texture2D texture, Rectangle rectangle)
        {
            if (rectangle.Width > 0 && rectangle.Height > 0)
                return rectangle;
            return texture == null ? rectangle : new Rectangle(0, 0, texture.Width, texture.Height);
        }
    }
}
