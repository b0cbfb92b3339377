/*
 * Base class for GPU particle renderers. A subclass supplies the vertex layout and builds the
 * index buffer in CreateIndexBuffer. It loads its effect through LoadContent, fills the Particles
 * array and sets DrawParticleNum. Draw then uploads that many entries into the shared dynamic
 * vertex buffer and issues one indexed draw call. The particle array has maxParticleNum entries,
 * which caps DrawParticleNum. Effect stays null until LoadContent runs, so Draw needs LoadContent
 * first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Abi_2.Visualizer.Laser.Objects;
using Hound.Utility;

namespace Abi_2.Effects
{
    public class ParticleManagerBase<Type> : IDisposable where Type : struct
    {
        public Game Game { get { return game; } }
        Game game;
        int maxParticleNum;
        int particlePrimNum;
        int strideSize;
        public Type[] Particles { get { return particles; } }

        // 変化しない情報
        public Effect Effect { get { return effect; } }

        public int ParticlePrimNum { get { return particlePrimNum; } }
        Effect effect;
        WritableVertexBuffer vertexBuffer;
        Type[] particles;
        VertexDeclaration particleVDecl;
        IndexBuffer primitiveIndexBuffer;
        int drawParticleNum;
        public int DrawParticleNum { get { return drawParticleNum; } set { drawParticleNum = value; } }

        public ParticleManagerBase(Game game, int maxParticleNum, int particlePrimNum, VertexElement[] VertexElements, int strideSize)
        {
            this.game = game;
            this.maxParticleNum = maxParticleNum;
            this.particlePrimNum = particlePrimNum;
            this.strideSize = strideSize;
            // CreateIndexBuffer is virtual and runs inside the base constructor, so an override
            // executes before the derived constructor body. It can rely on game and the sizes
            // assigned just above, but not on fields the subclass sets itself.
            primitiveIndexBuffer = CreateIndexBuffer(maxParticleNum);

            // 全てのバッファ情報を動的な頂点バッファに詰め込んだら、
            // マルチバッファリングされるように頂点バッファを3倍にしておく
            int numVertices = maxParticleNum * strideSize;

            vertexBuffer = new WritableVertexBuffer(game.GraphicsDevice, numVertices, 3);

            particleVDecl = new VertexDeclaration(Game.GraphicsDevice, VertexElements);
            particles = new Type[maxParticleNum];
            drawParticleNum = 0;
        }
        protected virtual void LoadContent(string effect, ContentManager content)
        {
            this.effect = content.Load<Effect>(effect);
        }

        /// <summary>
        /// Returns null here, but Draw binds the result as the device index buffer, so a drawing
        /// subclass must override it.
        /// </summary>
        protected virtual IndexBuffer CreateIndexBuffer(int particleCount)
        {
            return null;
        }

        public virtual void Dispose()
        {
            if (effect != null)
            {
                effect.Dispose();
                effect = null;
            }
            if (particleVDecl != null)
            {
                particleVDecl.Dispose();
                particleVDecl = null;
            }
            if (vertexBuffer != null)
            {
                vertexBuffer.Dispose();
                vertexBuffer = null;
            }
        }

        /// <summary>
        /// Flip runs on every call, before the empty check, so it happens even on frames that draw
        /// nothing.
        /// </summary>
        public virtual void Draw(GameTime gameTime)
        {
            vertexBuffer.Flip();

            if (drawParticleNum == 0)
                return;

            // SetData returns the offset where this frame's data landed, and that offset goes to
            // SetSource so the draw reads the region just written.
            int vertexOffset = vertexBuffer.SetData(particles, 0, drawParticleNum);
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();

            GraphicsDevice device = vertexBuffer.VertexBuffer.GraphicsDevice;
            device.VertexDeclaration = particleVDecl;
            device.Vertices[0].SetSource(vertexBuffer.VertexBuffer, vertexOffset, strideSize);
            device.Indices = primitiveIndexBuffer;
            // Each particle counts as one vertex and particlePrimNum triangles; 10 particles with
            // particlePrimNum 2 draw 20 triangles starting at index 0.
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, drawParticleNum,
                0, drawParticleNum * particlePrimNum);

            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
    }
}
