// Replacement for Hound's KeyFrameCommand: one animated value of a key frame (what Type says: position offset, scale, rotation, colour, alpha or visibility).
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.Sprite
{
    public enum KeyFrameCommandType
    {
        Position,
        Scale,
        Rotation,
        Color,
        Alpha,
        Visible,
    }

    public struct KeyFrameCommand
    {
        [XmlAttribute]
        public KeyFrameCommandType Type { get; set; }

        // Position: offset added to the node's Position; Scale: multiplies the node's Scale.
        [XmlAttribute]
        public float X { get; set; }

        [XmlAttribute]
        public float Y { get; set; }

        // Rotation: degrees added; Alpha: 0-255 multiplying the alpha; Visible: 0 hides.
        [XmlAttribute]
        public float Value { get; set; }

        // Color: "r,g,b,a" (0-255) multiplying the node's colour.
        [XmlAttribute("Color")]
        public string ColorText
        {
            get { return Node.FormatColor(Color); }
            set { Color = Node.ParseColor(value); }
        }

        [XmlIgnore]
        public Color Color { get; set; }

        [XmlIgnore]
        public Vector2 Position
        {
            get { return new Vector2(X, Y); }
            set { X = value.X; Y = value.Y; }
        }
    }
}
