/*
 * Carries a laser object's Alive and Bear flags, position, length and line normal.
 */
using Microsoft.Xna.Framework;

namespace Abi_2.Visualizer.Laser.Objects
{
    internal struct LaserObjectRet
    {
        public bool Alive;
        public bool Bear;
        public Vector3 Position;
        public float Length;
        public Vector3 LineNormal;
    }
}
