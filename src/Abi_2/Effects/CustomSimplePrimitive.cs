/*
 * Keeps a ring of equally sized vertex buffers and one CPU array, VertexData, of a struct vertex
 * type. SetData uploads VertexData into the current buffer, and Draw binds and draws that same
 * buffer. Flip moves to the next buffer, so one frame writes and draws one buffer and the next
 * frame uses another. DrawUserPrimitives ignores the ring and draws from an array it is given.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Effects
{
    public class CustomSimplePrimitive<Type> : IDisposable where Type : struct
    {
        public Game Game { get; private set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        private VertexDeclaration      vertexDeclaration;
        private VertexBuffer[]         vertexBuffers;
        private int                    vertexBufferIdx;
        private int                    vertexBufferNum;
        private int                    sizeInBytes;
        public  Type[]                 VertexData;

        /// <summary>
        /// sizeInBytes is the size of one vertex: each buffer holds sizeInBytes * vertexDataNum
        /// bytes, and Draw uses it as the stride. vertexBufferNum must be at least 1, or Flip
        /// divides by zero.
        /// </summary>
        public CustomSimplePrimitive(
            Game game,
            int vertexBufferNum,
            VertexElement[] elements,
            int sizeInBytes,
            int vertexDataNum )
        {
            Game           = game;
            GraphicsDevice = game.GraphicsDevice;
            vertexBufferIdx    = 0;
            this.vertexBufferNum = vertexBufferNum;
            this.sizeInBytes     = sizeInBytes;

            vertexDeclaration = new VertexDeclaration(GraphicsDevice, elements);
            VertexData = new Type[vertexDataNum];
            vertexBuffers = new VertexBuffer[vertexBufferNum];

            for (int i = 0; i < vertexBuffers.Length; i++)
            {
                vertexBuffers[i] =
                    new VertexBuffer(
                        GraphicsDevice,
                        sizeInBytes * vertexDataNum,
                        BufferUsage.None);
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < vertexBuffers.Length; i++)
                if (vertexBuffers[i] != null)
                {
                    vertexBuffers[i].Dispose();
                    vertexBuffers[i] = null;
                }

            if (vertexDeclaration != null)
            {
                vertexDeclaration.Dispose();
                vertexDeclaration = null;
            }
        }

        /// <summary>
        /// Uploads the whole array into the current buffer, so call Flip before this when a new
        /// buffer is wanted.
        /// </summary>
        public void SetData()
        {
            vertexBuffers[vertexBufferIdx].SetData(VertexData);
        }

        public void Flip()
        {
            // Wraps around the ring: with three buffers the index goes 0, 1, 2, 0.
            vertexBufferIdx = ++vertexBufferIdx % vertexBuffers.Length;
        }

        /// <summary>
        /// Draws primNum primitives from the start of the current buffer using a single pass of
        /// tech; the caller loops if there are several passes.
        /// </summary>
        public void Draw(
            Effect effect,
            EffectTechnique tech,
            int passIdx,
            PrimitiveType primType,
            int primNum)
        {
            GraphicsDevice.VertexDeclaration = vertexDeclaration;
            GraphicsDevice.Vertices[0].SetSource(
                vertexBuffers[vertexBufferIdx], 0, sizeInBytes);

            effect.CurrentTechnique = tech;
            effect.Begin();
            EffectPass pass = effect.CurrentTechnique.Passes[passIdx];
            pass.Begin();
            GraphicsDevice.DrawPrimitives(
                primType, 0, primNum);
            pass.End();
            effect.End();
        }

        /// <summary>
        /// Runs every pass of tech over the given array. The declaration is set here, but no buffer
        /// is bound, so the ring is left untouched.
        /// </summary>
        public void DrawUserPrimitives(Effect effect, EffectTechnique tech, PrimitiveType type, Type[] vertices, int primNum)
        {
            GraphicsDevice.VertexDeclaration = vertexDeclaration;

            effect.CurrentTechnique = tech;
            effect.Begin();
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];
                pass.Begin();
                GraphicsDevice.DrawUserPrimitives(
                    type, vertices, 0, primNum);
                pass.End();
            }
            effect.End();
        }

    }
}
