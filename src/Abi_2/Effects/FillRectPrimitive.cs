/*
 * Draws one axis-aligned, colored and textured rectangle as a four-vertex triangle strip, using
 * CustomSimplePrimitive for its buffer ring and its draw calls.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Effects
{
    public class FillRectPrimitive : IDisposable
    {
        private CustomSimplePrimitive<VertexPositionColorTexture> smpPrim;
        public VertexPositionColorTexture[] VertexData { get { return smpPrim.VertexData; } }

        public FillRectPrimitive(Game game, int vertexBufferNum)
        {
            smpPrim =
                new CustomSimplePrimitive<VertexPositionColorTexture>(
                    game, vertexBufferNum,
                    VertexPositionColorTexture.VertexElements,
                    VertexPositionColorTexture.SizeInBytes,
                    4);
        }

        public void Dispose()
        {
            if (smpPrim != null)
            {
                smpPrim.Dispose();
                smpPrim = null;
            }
        }

        /// <summary>
        /// Corners are written in strip order (top-left, top-right, bottom-left, bottom-right) with
        /// u0,v0 at (minx, maxy), and uploaded at once into the current buffer. Example: minx -1,
        /// miny -1, maxx 1, maxy 1 with UVs from 0 to 1 puts UV (0,0) at (-1,1) and UV (1,1) at
        /// (1,-1).
        /// </summary>
        public void SetVertexData(
            float   minx,
            float   miny,
            float   maxx,
            float   maxy,
            float   u0,
            float   v0,
            float   u1,
            float   v1,
            Color diffuse)
        {
            VertexPositionColorTexture[] vertices = smpPrim.VertexData;

            vertices[0] = new VertexPositionColorTexture(
                new Vector3(minx, maxy, 0), diffuse, new Vector2(u0, v0));
            vertices[1] = new VertexPositionColorTexture(
                new Vector3(maxx, maxy, 0), diffuse, new Vector2(u1, v0));
            vertices[2] = new VertexPositionColorTexture(
                new Vector3(minx, miny, 0), diffuse, new Vector2(u0, v1));
            vertices[3] = new VertexPositionColorTexture(
                new Vector3(maxx, miny, 0), diffuse, new Vector2(u1, v1));

            smpPrim.SetData();
        }

        /// <summary>
        /// Re-uploads the four vertices after they were edited through VertexData.
        /// </summary>
        public void SetData()
        {
            smpPrim.SetData();
        }

        public void Flip()
        {
            smpPrim.Flip();
        }

        /// <summary>
        /// Draws the rectangle once for each pass of tech; each call begins and ends the effect
        /// again.
        /// </summary>
        public void Draw(Effect effect, EffectTechnique tech)
        {
            for (int passIdx = 0; passIdx < tech.Passes.Count; passIdx++)
            {
                smpPrim.Draw(
                    effect, tech, passIdx, PrimitiveType.TriangleStrip, 2);
            }
        }

        public void Draw(Effect effect, EffectTechnique tech, int passIdx)
        {
            smpPrim.Draw(
                effect, tech, passIdx, PrimitiveType.TriangleStrip, 2);
        }
    }
}
