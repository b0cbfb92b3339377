/*
 * Keeps a list of Hexagons objects and draws them all each frame as one indexed triangle batch.
 * Updete advances each object, drops the ones whose Z has gone below zero, and builds a draw list
 * sorted by Z. Draw then splits that list into four chunks and gives each chunk its own slice of
 * the shared particle array. The four chunks are filled by jobs on the game's thread pool, and the
 * result is uploaded to a writable vertex buffer and drawn with the Hexagon effect. The expected
 * order is constructor, Initialize, LoadContent, then per frame Updete followed by Draw, with View
 * and Projection set before Draw.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#region
using Hound.Utility;
using Hound;
#endregion

namespace Abi_2.Visualizer.Hexa.Objects
{
    class HexagonsManager
    {
        /// <summary>
        /// Sizes the particle array, the vertex buffer and the prebuilt index buffer in
        /// LoadContent.
        /// </summary>
        public const int MaxParticleCount = 10000;
        /// <summary>
        /// Used only as the starting capacity of the hexagon lists, not as a hard limit.
        /// </summary>
        public const int MaxHexagonsNum = 32;


        /// <summary>
        /// A draw-list entry holding an index into listHexagons and that hexagon's Z. An Int of -1
        /// marks the end sentinel.
        /// </summary>
        private struct IntFloat
        {
            public int Int;
            public float Float;
        }

        /// <summary>
        /// DrawHexIdx, DrawHexNum and ParticleIdx are inputs written by Draw before the jobs run.
        /// SetParticleNum is the output each job writes back.
        /// </summary>
        private struct ParticleThreadInfo
        {
            public int DrawHexIdx;
            public int DrawHexNum;
            public int ParticleIdx;
            public int SetParticleNum;
        }


        private Game Game;

        private HexaVisualizerParam visualizerParam;

        private WritableVertexBuffer vertexBuffer;
        private HexagonParticle[] hexagonParticles;
        private VertexDeclaration particleVDecl;
        private IndexBuffer primitiveIndexBuffer;

        private List<Hexagons> listHexagons;
        private List<IntFloat> listDrawHexagons;

        private Matrix view, projection;

        private int particleCount;
        private int vertexBufferOffset;

        private Effect effect;
        private EffectTechnique effTechScene;
        private EffectTechnique effTechFog;
        private EffectParameter effPrmView;
        private EffectParameter effPrmProjection;
        private EffectParameter effPrmTexFogNear;
        private EffectParameter effPrmTexFogFar;
        private EffectParameter effPrmFogScale;
        private EffectParameter effPrmFogColor;

        private Color fogColor;

        /// <summary>
        /// Obtained from the game's services with "as", so it is null unless a ThreadPool service
        /// was registered before construction.
        /// </summary>
        private ThreadPool threadPool;
        private UpdateFunction[] setParticleThread;
        private ParticleThreadInfo[] particleThreadInfos;

        
        public Matrix View
        {
            set { view = value; }
        }
        public Matrix Projection
        {
            set { projection = value; }
        }
        
        
        
        public HexagonsManager(Game game, HexaVisualizerParam visualizerParam)
        {
            this.Game = game;
            this.visualizerParam = visualizerParam;

            this.fogColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            this.threadPool = Game.Services.GetService(typeof(ThreadPool)) as ThreadPool;
        }
        /// <summary>
        /// Creates the lists and the four job delegates. Updete, AddHexagons and Draw all depend on
        /// this having been called.
        /// </summary>
        public void Initialize()
        {
            listHexagons = new List<Hexagons>(MaxHexagonsNum);
            listDrawHexagons = new List<IntFloat>(MaxHexagonsNum + 1);

            hexagonParticles = new HexagonParticle[MaxParticleCount];

            setParticleThread = new UpdateFunction[4];
            setParticleThread[0] = new UpdateFunction(SetParticleThread0);
            setParticleThread[1] = new UpdateFunction(SetParticleThread1);
            setParticleThread[2] = new UpdateFunction(SetParticleThread2);
            setParticleThread[3] = new UpdateFunction(SetParticleThread3);
            particleThreadInfos = new ParticleThreadInfo[4];
        }
        public void LoadContent(ContentManager content)
        {
            this.effect = content.Load<Effect>("Visualizer/Hexa/Fx/Hexagon");
            this.effTechScene = this.effect.Techniques["Scene"];
            this.effTechFog = this.effect.Techniques["Fog"];
            this.effPrmView = this.effect.Parameters["View"];
            this.effPrmProjection = this.effect.Parameters["Projection"];
            this.effPrmTexFogNear = this.effect.Parameters["TexFogNear"];
            this.effPrmTexFogFar = this.effect.Parameters["TexFogFar"];
            this.effPrmFogScale = this.effect.Parameters["FogScale"];
            this.effPrmFogColor = this.effect.Parameters["FogColor"];

            // The index pattern is fixed, so it is built once for the maximum count and reused
            // every frame.
            this.primitiveIndexBuffer = CreateIndexBufferForPrimitive(MaxParticleCount);

            int spellDecalsBufferSize = MaxParticleCount * HexagonParticle.SizeInBytes;
            // Draw calls Flip before each upload, and SetData returns the byte offset that
            // SetSource then uses.
            this.vertexBuffer = new WritableVertexBuffer(this.Game.GraphicsDevice, spellDecalsBufferSize, 3);

            this.particleVDecl = new VertexDeclaration(this.Game.GraphicsDevice, HexagonParticle.VertexElements);
        }
        /// <summary>
        /// Each block of 30 indices describes six side triangles and four top triangles, and refers
        /// to 18 vertices starting at that block's offset.
        /// </summary>
        private IndexBuffer CreateIndexBufferForPrimitive(int particleCount)
        {
            int sideTriCount = 6;
            int topTriCount = 4;
            int hexBufferSize = sideTriCount * 3 + topTriCount * 3;
            int indicesLength = particleCount * hexBufferSize;

            IndexBuffer buffer = new IndexBuffer(Game.GraphicsDevice, indicesLength * sizeof(uint), BufferUsage.WriteOnly, IndexElementSize.ThirtyTwoBits);
            uint[] indices = new uint[indicesLength];

            uint offset = 0;
            for (int i = 0; i < indicesLength; i += hexBufferSize)
            {
                int idx = i;
                // Steps n by 2 over 0, 2 and 4, and writes two triangles each time. For n = 0
                // these are (0,1,3) and (0,3,2); for n = 4 they are (8,9,11) and (8,11,10).
                for (int n = 0; n < sideTriCount; n += 2)
                {
                    indices[idx + n * 3] = offset + (uint)n * 2;
                    indices[idx + n * 3 + 1] = offset + (uint)n * 2 + 1;
                    indices[idx + n * 3 + 2] = offset + (uint)n * 2 + 3;

                    indices[idx + n * 3 + 3] = offset + (uint)n * 2;
                    indices[idx + n * 3 + 4] = offset + (uint)n * 2 + 3;
                    indices[idx + n * 3 + 5] = offset + (uint)n * 2 + 2;
                }

                int topIdx = i + sideTriCount * 3;
                // Makes a fan from vertex 12: (12,13,14), (12,14,15), (12,15,16) and (12,16,17),
                // which covers vertices 12 to 17.
                for (int n = 0; n < topTriCount; n++)
                {
                    indices[topIdx + n * 3] = offset + 12;
                    indices[topIdx + n * 3 + 1] = offset + 12 + (uint)n + 1;
                    indices[topIdx + n * 3 + 2] = offset + 12 + (uint)n + 2;
                }

                // Moves to the next group of 18 vertices, matching the highest index 17 used
                // above.
                offset += 18;
            }

            buffer.SetData(indices);

            return buffer;
        }
        /// <summary>
        /// Nulls each resource after disposing it, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.particleVDecl != null)
            {
                this.particleVDecl.Dispose();
                this.particleVDecl = null;
            }
            if (this.vertexBuffer != null)
            {
                this.vertexBuffer.Dispose();
                this.vertexBuffer = null;
            }
            if (this.primitiveIndexBuffer != null)
            {
                this.primitiveIndexBuffer.Dispose();
                this.primitiveIndexBuffer = null;
            }
            if (this.effect != null)
            {
                this.effect.Dispose();
                this.effect = null;
            }
        }

        public void Updete(GameTime gameTime)
        {
            IntFloat add;
            add.Int = -1;
            add.Float = 0.0f;
            // The list starts with only the -1 sentinel, so every real entry is inserted in front
            // of it and the last slot always stays the sentinel.
            listDrawHexagons.Clear();
            listDrawHexagons.Add(add);

            // Walks backwards so that removing entry i leaves the hexagons not yet visited at the
            // same indices.
            for (int i = this.listHexagons.Count - 1; i >= 0; i--)
            {
                listHexagons[i].Update(gameTime);

                float pos = listHexagons[i].Position.Z;
                if (pos < 0)
                {
                    this.listHexagons[i].Enable = false; this.listHexagons.RemoveAt(i);
                    
                    // Entries already in the draw list all have indices above i, so the removal
                    // moves each of them down by one. The loop stops before the last slot, which
                    // keeps the sentinel at -1.
                    for (int c = 0; c < (this.listDrawHexagons.Count - 1); c++)
                    {
                        add = this.listDrawHexagons[c];
                        add.Int--;
                        this.listDrawHexagons[c] = add;
                    }
                }
                else
                {
                    // Inserts before the first entry with a larger Z, or before the sentinel, so
                    // the list ends up in ascending Z. For example, Z values [5, 2, 8] at indices
                    // 0 to 2 give the order 1, 0, 2.
                    for (int c = 0; c < this.listDrawHexagons.Count; c++)
                    {
                        if (this.listDrawHexagons[c].Int == -1)
                        {
                            add.Int = i;
                            add.Float = pos;
                            this.listDrawHexagons.Insert(c, add);
                            break;
                        }
                        if (this.listDrawHexagons[c].Float > pos)
                        {
                            add.Int = i;
                            add.Float = pos;
                            this.listDrawHexagons.Insert(c, add);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The four job methods are identical except for the slot they use. Each writes its
        /// hexagons one after another, starting at its own ParticleIdx.
        /// </summary>
        private void SetParticleThread0(GameTime gametime)
        {
            particleThreadInfos[0].SetParticleNum = 0;
            for (int i = particleThreadInfos[0].DrawHexIdx; i < (particleThreadInfos[0].DrawHexIdx + particleThreadInfos[0].DrawHexNum); i++)
            {
                int hexIdx = listDrawHexagons[i].Int;
                particleThreadInfos[0].SetParticleNum += listHexagons[hexIdx].SetParticle
                (
                    ref hexagonParticles,
                    particleThreadInfos[0].ParticleIdx + particleThreadInfos[0].SetParticleNum
                );
            }
        }
        private void SetParticleThread1(GameTime gametime)
        {
            particleThreadInfos[1].SetParticleNum = 0;
            for (int i = particleThreadInfos[1].DrawHexIdx; i < (particleThreadInfos[1].DrawHexIdx + particleThreadInfos[1].DrawHexNum); i++)
            {
                int hexIdx = listDrawHexagons[i].Int;
                particleThreadInfos[1].SetParticleNum += listHexagons[hexIdx].SetParticle
                (
                    ref hexagonParticles,
                    particleThreadInfos[1].ParticleIdx + particleThreadInfos[1].SetParticleNum
                );
            }
        }
        private void SetParticleThread2(GameTime gametime)
        {
            particleThreadInfos[2].SetParticleNum = 0;
            for (int i = particleThreadInfos[2].DrawHexIdx; i < (particleThreadInfos[2].DrawHexIdx + particleThreadInfos[2].DrawHexNum); i++)
            {
                int hexIdx = listDrawHexagons[i].Int;
                particleThreadInfos[2].SetParticleNum += listHexagons[hexIdx].SetParticle
                (
                    ref hexagonParticles,
                    particleThreadInfos[2].ParticleIdx + particleThreadInfos[2].SetParticleNum
                );
            }
        }
        private void SetParticleThread3(GameTime gametime)
        {
            particleThreadInfos[3].SetParticleNum = 0;
            for (int i = particleThreadInfos[3].DrawHexIdx; i < (particleThreadInfos[3].DrawHexIdx + particleThreadInfos[3].DrawHexNum); i++)
            {
                int hexIdx = listDrawHexagons[i].Int;
                particleThreadInfos[3].SetParticleNum += listHexagons[hexIdx].SetParticle
                (
                    ref hexagonParticles, 
                    particleThreadInfos[3].ParticleIdx + particleThreadInfos[3].SetParticleNum
                );
            }
        }
        public void Draw(GameTime gameTime, Texture2D fogNear, Texture2D fogFar)
        {
            // Flip comes before the upload so the frame writes into the buffer that SetData
            // targets next.
            this.vertexBuffer.Flip();

            this.particleCount = 0;

            int drawHexIdx = 0;
            // Chunk size is ceil(N / 4) for N real entries, and the clamp below trims it to what
            // remains. N = 10 gives chunks of 3, 3, 3 and 1. N = 2 gives 1, 1, 0 and 0.
            int totalDrawHexNum = (int)Math.Ceiling((double)(listDrawHexagons.Count - 1) / (double)particleThreadInfos.Length);
            int drawHexListCount = listDrawHexagons.Count - 1;
            int particleIdx = 0;
            for (int i = 0; i < particleThreadInfos.Length; i++)
            {
                if (totalDrawHexNum > drawHexListCount)
                {
                    totalDrawHexNum = drawHexListCount;
                }

                particleThreadInfos[i].DrawHexIdx = drawHexIdx;
                particleThreadInfos[i].DrawHexNum = totalDrawHexNum;
                particleThreadInfos[i].ParticleIdx = particleIdx;
                // Adds up GetParticleNum for this chunk so the next chunk starts right after it.
                // The jobs' slices stay separate only if SetParticle writes no more entries than
                // GetParticleNum reports.
                for (int c = drawHexIdx; c < (drawHexIdx + totalDrawHexNum); c++)
                {
                    int hexIdx = listDrawHexagons[c].Int;
                    particleIdx += listHexagons[hexIdx].GetParticleNum();
                }

                drawHexIdx += totalDrawHexNum;
                drawHexListCount -= totalDrawHexNum;
            }

            threadPool.AddQueue(setParticleThread[0]);
            threadPool.AddQueue(setParticleThread[1]);
            threadPool.AddQueue(setParticleThread[2]);
            threadPool.AddQueue(setParticleThread[3]);

            // The sum that follows reads each job's SetParticleNum, so it relies on all four jobs
            // having finished when Start returns.
            threadPool.Start(gameTime, true);

            for (int i = 0; i < particleThreadInfos.Length; i++)
            {
                this.particleCount += particleThreadInfos[i].SetParticleNum;
            }

            // With nothing to draw, the upload and all effect setup are skipped.
            if (particleCount == 0)
            {
                return;
            }
            // Uploads only the filled prefix of hexagonParticles.
            this.vertexBufferOffset = this.vertexBuffer.SetData(this.hexagonParticles, 0, this.particleCount);
            
            this.Game.GraphicsDevice.VertexDeclaration = this.particleVDecl;
            this.Game.GraphicsDevice.Vertices[0].SetSource(this.vertexBuffer.VertexBuffer, this.vertexBufferOffset, HexagonParticle.SizeInBytes);

            this.effect.CurrentTechnique = this.effTechScene;
            
            this.effPrmView.SetValue(this.view);
            this.effPrmProjection.SetValue(this.projection);
            this.effPrmFogScale.SetValue(visualizerParam.DefaultParam.FogScale);
            this.effPrmFogColor.SetValue(this.fogColor.ToVector4());
            
            this.effPrmTexFogNear.SetValue(fogNear);
            this.effPrmTexFogFar.SetValue(fogFar);
            
            this.effect.Begin();
            this.effect.CurrentTechnique.Passes[0].Begin();
            this.Game.GraphicsDevice.Indices = this.primitiveIndexBuffer;
            // Draws 10 triangles per counted particle, which matches the 10 triangles in each
            // index block built above.
            this.Game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, this.particleCount, 0, this.particleCount * 10);
            this.effect.CurrentTechnique.Passes[0].End();
            this.effect.End();
            
        }

        /// <summary>
        /// The new hexagon becomes visible at the next Updete, when it is first placed in the draw
        /// list.
        /// </summary>
        public void AddHexagons(Hexagons hexagons)
        {
            listHexagons.Add(hexagons);
            hexagons.Enable = true;
        }

        /// <summary>
        /// Counts every hexagon still in the list, whether or not it has reached the draw list yet.
        /// </summary>
        public int GetHexagonsNum()
        {
            return this.listHexagons.Count;
        }
    }
}
