// Replacement for Hound's Particle_Parameters: how GpuParticle.Emit makes a burst of particles.
using Microsoft.Xna.Framework;

namespace Hound.Graphics.SpriteEffect
{
    public struct Particle_Parameters
    {
        public Vector3 position;   // where the burst starts
        public float life;         // seconds each particle lives
        public Vector2 anglemin;   // direction range: X around the Z axis, Y from the Z axis (radians)
        public Vector2 anglemax;
        public bool randomrot;     // random sprite rotation
        public Vector2 cut;        // top-left of the particle's picture in the texture (pixels)
        public float cutsize;      // its width and height (pixels)
        public float scale;        // world size of a particle
        public float speedmin;     // world units per 1/60 s
        public float speedmax;
        public int count;          // particles in the burst
    }
}
