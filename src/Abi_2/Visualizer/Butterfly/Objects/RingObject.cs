/*
 * Moves one ring along +Z by a step proportional to d and reports when it has passed Z = 100.
 * Initialize resets the ring to the origin, Start sets its first step and Update advances it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Abi_2.Visualizer.Butterfly.Objects;

namespace Abi_2.Visualizer.Butterfly.Objects
{
    class RingObject : IDisposable
    {
        private const float Speed = 0.0035f;

        /// <summary>位置</summary>
        public Vector3 Position;
        public float Depth;

        public RingObject()
        {
            
        }

        public void Dispose()
        {
        }

        public void Initialize()
        {
            this.Position = Vector3.Zero;
            this.Depth = 1.0f;
        }

        public void Start(float d)
        {
            this.Position.Z = RingObject.Speed * d;
        }

        /// <summary>
        /// With d = 1 each call adds 0.0035, so about 28,600 calls pass before it returns false.
        /// </summary>
        public bool Update(float d)
        {
            this.Position.Z += RingObject.Speed * d;

            if (this.Position.Z >= 100.0f) return false;
            return true;
        }
    }
}
