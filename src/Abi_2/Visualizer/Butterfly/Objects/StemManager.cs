/*
 * Draws a chain of line segments as particles on top of ParticleManagerBase. Add appends a segment
 * from the previous end point to a new position and keeps the Prev and Next neighbours linked.
 * Segments come from a fixed pool of StemObject instances, and the first activeObjectNum of them
 * are live. Update ages each live object and compacts the pool when one expires. Draw copies the
 * live segments into the base Particles array, sets the effect parameters and calls the base draw.
 * The effect is loaded in the constructor through a private ContentManager, which Dispose unloads.
 */
using Microsoft.Xna.Framework;

using Abi_2.Effects;
using Hound.Utility;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Abi_2.Visualizer.Butterfly.Objects
{
    class StemManager : ParticleManagerBase<StemVertex>
    {
        const int MaxParticleNum = 1000;
        const int ParticlePrimNum = 2;
        /// <summary>
        /// MaxObjectNum is below MaxParticleNum, so the live count copied into Particles in Draw
        /// always fits the array.
        /// </summary>
        const int MaxObjectNum = 500;

        ContentManager content;
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 CamDir { get; set; }

        EffectParameter effPrmWorld;
        EffectParameter effPrmView;
        EffectParameter effPrmProjection;
        EffectParameter effPrmCamDir;
        EffectParameter effPrmColor;
        
        StemObject[] objects;
        StemObject lastObj = null;
        int activeObjectNum;

        ButterflyVisualizerParam visualizerParam;

        public StemManager(Game game, ButterflyVisualizerParam visualizerParam)
            : base(game, MaxParticleNum, ParticlePrimNum, StemVertex.VertexElements, StemVertex.SizeInBytes)
        {
            this.visualizerParam = visualizerParam;
            // A separate ContentManager lets Dispose unload this effect without touching the
            // assets held by game.Content.
            content = new ContentManager(game.Services, game.Content.RootDirectory);
            LoadContent("Visualizer/Butterfly/Fx/Stem", content);
            effPrmWorld = Effect.Parameters["World"];
            effPrmView = Effect.Parameters["View"];
            effPrmProjection = Effect.Parameters["Projection"];
            effPrmCamDir = Effect.Parameters["CamDir"];
            effPrmColor = Effect.Parameters["Color"];

            objects = new StemObject[MaxObjectNum];
            for (int i = 0; i < MaxObjectNum; i++)
            {
                objects[i] = new StemObject();
            }
        }

        /// <summary>
        /// Called from the base constructor before this class's constructor body, so it relies only
        /// on Game and the constant. Each particle gets a quad of two triangles over four vertices:
        /// particle 0 uses 0,1,2 and 2,1,3, and particle 1 uses 4,5,6 and 6,5,7.
        /// </summary>
        protected override IndexBuffer CreateIndexBuffer(int particleCount)
        {
            int numIndices = particleCount * ParticlePrimNum * 3;
            // With 1000 particles this gives 6000 indices; numIndices × 2 × 2 allots 4 bytes each,
            // the size of a 32-bit index.
            IndexBuffer primitiveIndexBuffer = new IndexBuffer(Game.GraphicsDevice, numIndices * 2 * 2,
                                                                BufferUsage.WriteOnly, IndexElementSize.ThirtyTwoBits);

            uint[] indices = new uint[numIndices];
            uint k = 0;
            for (int i = 0; i < numIndices; i += 6)
            {
                indices[i + 0] = k;
                indices[i + 1] = k + 1;
                indices[i + 2] = k + 2;
                indices[i + 3] = k + 2;
                indices[i + 4] = k + 1;
                indices[i + 5] = k + 3;
                k += 4;
            }
            primitiveIndexBuffer.SetData(indices);
            return primitiveIndexBuffer;
        }

        public override void Dispose()
        {
            if (content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }
            base.Dispose();
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < activeObjectNum; i++)
            {
                // An expired object is swapped with the last live one, and i steps back so the
                // swapped-in object is updated in this same pass. For example, with 3 live and
                // object 0 expiring, objects 0 and 2 trade places, the count drops to 2 and slot 0
                // is checked again. Live order is not preserved.
                if (!objects[i].Update(gameTime))
                {
                    if (i < activeObjectNum - 1)
                    {
                        StemObject tmp = objects[i];
                        objects[i] = objects[activeObjectNum - 1];
                        objects[activeObjectNum - 1] = tmp;
                        i--;
                    }
                    // 非アクティブにする
                    activeObjectNum--;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // tmpv is the base class's own array, so these writes are exactly what base.Draw
            // uploads.
            StemVertex[] tmpv = Particles;
            for (int i = 0; i < activeObjectNum; i++)
            {
                tmpv[i].StartPos = objects[i].Start;
                tmpv[i].EndPos = objects[i].End;
                tmpv[i].PrevPos = objects[i].Prev;
                tmpv[i].NextPos = objects[i].Next;
                tmpv[i].StartAlpha = objects[i].StartAlpha;
                tmpv[i].EndAlpha = objects[i].EndAlpha;
            }
            DrawParticleNum = activeObjectNum;

            effPrmWorld.SetValue(World);
            effPrmView.SetValue(View);
            effPrmProjection.SetValue(Projection);
            effPrmCamDir.SetValue(CamDir);
            effPrmColor.SetValue(visualizerParam.DefaultParam.StemColor.ToVector3());
            base.Draw(gameTime);
        }

        public void Add(Vector3 pos)
        {
            // When every pool slot is live, the new point is dropped.
            if (activeObjectNum >= MaxObjectNum) return;

            objects[activeObjectNum].Initialize();
            objects[activeObjectNum].End = objects[activeObjectNum].Next = pos;
            // The new segment starts at the previous end, its Prev is the previous start, and the
            // previous segment's Next becomes the new end. Add(A) then Add(B) gives segments 0→A
            // and A→B, and the first segment's Next becomes B.
            if (lastObj != null)
            {
                objects[activeObjectNum].Start = lastObj.End;
                objects[activeObjectNum].Prev = lastObj.Start;
                lastObj.Next = objects[activeObjectNum].End;
            }
            else
            {
                // The first segment ever added starts at the origin.
                objects[activeObjectNum].Start = objects[activeObjectNum].Prev = Vector3.Zero;
            }
            lastObj = objects[activeObjectNum];
            activeObjectNum++;
        }
    }
}
