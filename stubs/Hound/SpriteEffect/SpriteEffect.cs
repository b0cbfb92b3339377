// Replacement for Hound's SpriteEffect: one playing instance of a Sequence at a world position; Timer (ms) is advanced by its owner.
using Microsoft.Xna.Framework;

namespace Hound.Graphics.SpriteEffect
{
    public class SpriteEffect
    {
        public SpriteEffect()
        {
            Scale = 1f;
        }

        // Null means the slot is free.
        public Sequence Sequence { get; set; }

        public int Timer { get; set; }

        public Vector3 Position { get; set; }

        // Radians, turning the picture on screen.
        public float Angle { get; set; }

        public float Scale { get; set; }

        // True while the sequence has frames left to show.
        public bool IsEnable
        {
            get { return Sequence != null && Timer < Sequence.Duration; }
        }
    }
}
