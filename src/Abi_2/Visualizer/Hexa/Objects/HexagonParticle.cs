/*
 * Lays out one hexagon particle as vertex data: twelve floats packed into three four-component
 * groups plus a colour, described to the graphics device by VertexElements.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Hexa.Objects
{
    public struct HexagonParticle
    {
        public Vector3 Position;
        public float Scale;
        public float Rotation;
        public float MapSize;
        public float MapX;
        public float MapY;
        public float OutlineAlphaLD;
        public float OutlineAlphaLU;
        public float OutlineAlphaUP;
        public float PrimitiveAlpha;
        public Color Color;

        /// <summary>
        /// Sequential layout makes this 52 bytes: three 16-byte groups and a 4-byte colour.
        /// </summary>
        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(HexagonParticle)); } }
        /// <summary>
        /// Offsets depend on field order: Position and Scale at 0, Rotation to MapY at 16, the
        /// three outline alphas and PrimitiveAlpha at 32, Color at 48, so reordering fields breaks
        /// the mapping.
        /// </summary>
        public static VertexElement[] VertexElements =
            new VertexElement[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, 16, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(0, 32, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
                new VertexElement(0, 48, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
            };
    }
}
