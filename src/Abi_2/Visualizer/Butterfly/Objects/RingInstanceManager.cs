/*
 * Draws rings as a batch of particles. Each RingVertex carries a position, a colour and three
 * per-ring sizes. The base particle manager fills and draws the buffers, while this class supplies
 * the quad index pattern and the effect's transform parameters. LoadContent must run before Draw,
 * because it loads the effect and fetches the World, View and Projection handles that Draw writes
 * to. Draw reads the World, View and Projection properties each time it runs, so callers set them
 * before each Draw.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Abi_2.Effects;

namespace Abi_2.Visualizer.Butterfly.Objects
{
    /// <summary>
    /// Packed with no padding so the offsets 0, 12 and 16 in VertexElements match the fields;
    /// SizeInBytes comes to 28 bytes (12 for the Vector3, 4 for the Color, 12 for the three
    /// floats).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RingVertex
    {
        public Vector3 Position;
        public Color Color;
        public float RadiusW;
        public float RadiusH;
        public float Depth;

        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(RingVertex)); } }
        /// <summary>
        /// RadiusW, RadiusH and Depth have no element of their own: the third element reads the 12
        /// bytes from offset 16 as one Vector3 texture coordinate, so their field order is the
        /// component order the shader receives.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
	    {
		    new VertexElement(0,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
	    };
    }

    class RingInstanceManager : ParticleManagerBase<RingVertex>
    {
        /// <summary>
        /// Passed to the base as RectPerRing * 2 = 160, the per-particle count that
        /// CreateIndexBuffer reads back as ParticlePrimNum, so 80 quads of two triangles each per
        /// ring.
        /// </summary>
        private const int RectPerRing = 80;

        #region エフェクトハンドル

        private EffectParameter effPrmWorld;
        private EffectParameter effPrmView;
        private EffectParameter effPrmProjection;

        #endregion

        #region エフェクトパラメータプロパティ

        /// <summary>ワールド座標変換行列</summary>
        public Matrix World { private get; set; }

        /// <summary>ビュー座標変換行列</summary>
        public Matrix View { private get; set; }

        /// <summary>プロジェクション座標変換行列</summary>
        public Matrix Projection { private get; set; }

        /// <summary>シーンのマテリアルテクスチャー</summary>
        public Texture2D Material { private get; set; }

        #endregion

        /// <summary>
        /// maxDrawObjectNum is handed straight to the base as the particle capacity.
        /// </summary>
        public RingInstanceManager(Game game, int maxDrawObjectNum) :
            base(game, maxDrawObjectNum, RectPerRing * 2, RingVertex.VertexElements, RingVertex.SizeInBytes)
        {
        }

        /// <summary>
        /// 必要な変数、読み込んでおきたいデータを読み込みます。
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            // マテリアルエフェクト。
            base.LoadContent("Visualizer/Butterfly/Fx/Effect", content);

            // エフェクト ハンドルを取得。
            this.effPrmWorld = this.Effect.Parameters["World"];
            this.effPrmView = this.Effect.Parameters["View"];
            this.effPrmProjection = this.Effect.Parameters["Projection"];

        }

        /// <summary>
        /// Builds one shared index list. Every run of 6 indices is two triangles, (v, v+1, v+2) and
        /// (v+2, v+1, v+3), over the next four vertices, and then v advances by 4. With 2 particles
        /// and a ParticlePrimNum of 160, indexCount is 960 and the vertex numbers run from 0 to
        /// 639. Indices are 16-bit, so the vertices addressed must stay below 65536.
        /// </summary>
        protected override IndexBuffer CreateIndexBuffer(int particleCount)
        {
            int indexCount = particleCount * this.ParticlePrimNum * 3;
            IndexBuffer ib = new IndexBuffer(
                this.Game.GraphicsDevice,
                indexCount * sizeof(UInt16), BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
            UInt16[] indices = new UInt16[indexCount];
            UInt16 index = 0;
            for (int i = 0; i < indexCount; i += 6)
            {
                indices[i + 0] = index;
                indices[i + 1] = (UInt16)(index + 0 + 1);
                indices[i + 2] = (UInt16)(index + 0 + 2);
                indices[i + 3] = (UInt16)(index + 0 + 2);
                indices[i + 4] = (UInt16)(index + 0 + 1);
                indices[i + 5] = (UInt16)(index + 0 + 3);
                index += 4;
            }

            ib.SetData(indices);

            return ib;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// tech must name a technique present in the loaded effect. The matrices are pushed first
        /// so that the base draw sees this frame's values.
        /// </summary>
        public void Draw(GameTime gameTime, string tech)
        {
            // エフェクトのパラメータを設定。
            this.effPrmWorld.SetValue(this.World);
            this.effPrmView.SetValue(this.View);
            this.effPrmProjection.SetValue(this.Projection);

            // 指定されたエフェクトテクニックを使用して描画。
            this.Effect.CurrentTechnique = this.Effect.Techniques[tech];
            base.Draw(gameTime);
        }
    }
}
