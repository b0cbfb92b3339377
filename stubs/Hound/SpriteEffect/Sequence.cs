// Replacement for Hound's sprite effect Sequence: a named flip-book of frames of one texture, each shown FrameTime ms.
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.SpriteEffect
{
    public class Sequence
    {
        readonly List<SequenceFrame> frames = new List<SequenceFrame>();

        public Sequence()
        {
            FrameTime = 33;
            Size = 10f;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute("Texture")]
        public string TextureName { get; set; }

        // Milliseconds each frame is shown.
        [XmlAttribute]
        public int FrameTime { get; set; }

        // World size of the drawn quad at SpriteEffect.Scale 1.
        [XmlAttribute]
        public float Size { get; set; }

        [XmlElement("Frame")]
        public List<SequenceFrame> Frames
        {
            get { return frames; }
        }

        [XmlIgnore]
        public Texture2D Texture { get; set; }

        // Total play time in ms.
        public int Duration
        {
            get { return frames.Count * FrameTime; }
        }

        // The frame showing at the time, or null once the sequence has ended.
        public SequenceFrame FrameAt(int timeMs)
        {
            if (timeMs < 0 || FrameTime <= 0 || timeMs >= Duration)
                return null;
            return frames[timeMs / FrameTime];
        }
    }

    public class SequenceFrame
    {
        [XmlAttribute] public int X { get; set; }
        [XmlAttribute] public int Y { get; set; }
        [XmlAttribute] public int Width { get; set; }
        [XmlAttribute] public int Height { get; set; }

        public Rectangle Rectangle
        {
            get { return new Rectangle(X, Y, Width, Height); }
        }
    }
}
