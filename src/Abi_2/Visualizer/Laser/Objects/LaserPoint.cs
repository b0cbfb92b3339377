/*
 * Holds one laser point's state as public mutable fields: alive and stop flags, position, normal
 * vector, maximum length, color and speed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Laser.Objects
{
    internal class LaserPoint
    {
        public bool Alive;
        public Vector3 Position;
        public Vector3 Normal;
        public float MaxLength;
        public Color Color;
        public float Speed;
        public bool Stop;

        public LaserPoint()
        {
        }

        public void Update(GameTime gameTime)
        {
        }
    }
}
