/*
 * Holds a list of pendulums, each with a 2D position, a radius and a speed.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Abi_2.Visualizer.Gear.Objects
{
    public struct PendulumParam
    {
        public List<PendulumInfo> PendulumInfos;

        public struct PendulumInfo
        {
            public Vector2 Position;
            public float Radius;
            public float Speed;
        }
    }
}
