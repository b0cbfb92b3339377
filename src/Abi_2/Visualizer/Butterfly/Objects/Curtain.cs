/*
 * Builds one curtain as a fan of fading triangles around the origin and spins it about the Z axis.
 * The constructor writes 3 × primNum vertices into a caller-owned CurtainVertex array starting at
 * vertexIndex, so the caller must reserve that range. After that, Update only changes World and
 * leaves the vertex data alone. Sharing one Random gives each curtain a different layout.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Content;

namespace Abi_2.Visualizer.Butterfly.Objects
{
    /// <summary>
    /// Field order must match VertexElements: Position at byte 0, Color at byte 12, and Layer at
    /// byte 16, which the effect reads as the first texture coordinate.
    /// </summary>
    public struct CurtainVertex
    {
        public Vector3 Position;
        public Color Color;
        public float Layer;

        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(CurtainVertex)); } }
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }

    class CurtainInfo
    {
        public int PrimNum;
        public Color Color;
        public float RotateSpeed;
        public int Layer;
        public int Depth;
    }
    
    class Curtain : IDisposable
    {
        Random rand;
        int primNum;
        public Matrix World { get; private set; }
        float rotRadian;
        public float RotateSpeed { get; set; }

        public Curtain(int primNum, CurtainVertex[] vertexData, int vertexIndex, int layer, Random rand, CurtainInfo info)
        {
            this.rand = rand;
            this.primNum = primNum;
            World = Matrix.Identity;
            rotRadian = 0;
            RotateSpeed = info.RotateSpeed;
            SetVertexData(vertexData, vertexIndex, info);
        }
        void SetVertexData(CurtainVertex[] vertexData, int vertexIndex, CurtainInfo info)
        {
            // Each array gets 2 × primNum random weights from 25 to 99. segmentsS divides the full
            // circle into start positions, and segmentsR sets the triangle widths.
            int[] segmentsS = new int[primNum * 2];
            int[] segmentsR = new int[primNum * 2];
            int totalS = 0;
            int totalR = 0;
            for (int j = 0; j < primNum * 2; j++)
            {
                segmentsS[j] = rand.Next(25, 100);
                totalS += segmentsS[j];
                segmentsR[j] = rand.Next(25, 100);
                totalR += segmentsR[j];
            }
            int totalSegCount = 0;
            for (int k = 0; k < primNum * 2; k++)
            {
                // speed is the angle where segment k starts, taken from the running share of the S
                // weights; with S = [50, 50], segment 0 starts at 0 and segment 1 at π.
                float speed = MathHelper.TwoPi * totalSegCount / totalS;
                totalSegCount += segmentsS[k];
                // rotate is segment k's share of the total R weights, turned into an angle; with R
                // = [30, 90], segment 0 spans 2π·30/120 = π/2.
                float rotate = MathHelper.TwoPi * segmentsR[k] / totalR;
                // Only even segments emit a triangle, so exactly primNum triangles are written and
                // the odd segments become gaps between them.
                if ((k % 2) == 1) continue;
                float len = info.Depth * 1.0f;
                // The outer corners sit at speed ± rotate/2 on a circle of radius Depth at z =
                // Depth, which forms a cone with its tip at the origin.
                Vector3 one = new Vector3((float)Math.Sin(speed - (rotate / 2)) * len, (float)Math.Cos(speed - (rotate / 2)) * len, info.Depth);
                Vector3 two = new Vector3((float)Math.Sin(speed + (rotate / 2)) * len, (float)Math.Cos(speed + (rotate / 2)) * len, info.Depth);

                vertexData[vertexIndex + 0].Position = new Vector3(0, 0, 0);
                vertexData[vertexIndex + 0].Color = info.Color;
                vertexData[vertexIndex + 0].Layer = info.Layer;

                vertexData[vertexIndex + 1].Position = one;
                // The outer vertices keep the RGB values but have alpha 0, so each triangle fades
                // from its solid center vertex out to its rim.
                vertexData[vertexIndex + 1].Color = new Color(info.Color.R, info.Color.G, info.Color.B, 0);
                vertexData[vertexIndex + 1].Layer = info.Layer;

                vertexData[vertexIndex + 2].Position = two;
                vertexData[vertexIndex + 2].Color = new Color(info.Color.R, info.Color.G, info.Color.B, 0);
                vertexData[vertexIndex + 2].Layer = info.Layer;
                vertexIndex += 1 * 3;
            }
        }

        public void Dispose()
        {
        }

        public void Update(GameTime gameTime)
        {
            // RotateSpeed is in radians per millisecond of game time; rotRadian keeps
            // accumulating, and World is rebuilt from it on each call.
            rotRadian += (float)gameTime.ElapsedGameTime.TotalMilliseconds * RotateSpeed;
            World = Matrix.CreateRotationZ(rotRadian);
        }
    }
}
