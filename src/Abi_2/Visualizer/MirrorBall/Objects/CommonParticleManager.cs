/*
 * Draws the mirror-ball particles through ParticleManagerBase<Particle> with the shader
 * Visualizer/MirrorBall/Fx/Particle, expanding each particle into a four-vertex quad. LoadContent
 * must be called before Draw: it loads the shader through the base class, caches every parameter
 * handle, and allocates PixelWorld (5 matrices) and LightPoss (3 positions). The caller supplies
 * matrices, camera positions, textures, reflectivity and three lights through the properties. Draw
 * pushes all of them to the shader and then lets the base class draw. Dispose also disposes the
 * material and cube textures that were assigned, so this manager owns them once they are set.
 */
using Abi_2.Effects;
using Hound.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.MirrorBall.Objects
{
    /// <summary>
    /// パーティクル管理クラス
    /// </summary>
    public class CommonParticleManager : ParticleManagerBase<Particle>
    {
        /// <summary>
        /// This value equals the length of the PixelWorld array allocated in LoadContent.
        /// </summary>
        const int MaxObjectNum = 5;

        /// <summary>ビュー行列</summary>
        private Matrix view;

        /// <summary>プロジェクション行列</summary>
        private Matrix projection;

        /// <summary>カメラのワールド座標</summary>
        private Vector3 cameraPosition;

        /// <summary>ビュー空間でのカメラのワールド座標</summary>
        private Vector3 viewCameraPosition;

        /// <summary>テクスチャ</summary>
        private Texture2D material;

        /// <summary>キューブテクスチャ</summary>
        private TextureCube cubeCanvasTexture;

        /// <summary>反射率</summary>
        private float reflectScale = 0.0f;

        /// <summary>エフェクトパラメータ（ピクセルシェーダーで表現する単位分のワールド変換行列）</summary>
        private EffectParameter effPrmPixelWorld;

        /// <summary>エフェクトパラメータ（ワールド変換行列）</summary>
        private EffectParameter effPrmWorld;

        /// <summary>エフェクトパラメータ（ビュー行列）</summary>
        private EffectParameter effPrmView;

        /// <summary>エフェクトパラメータ（プロジェクション行列）</summary>
        private EffectParameter effPrmProjection;

        /// <summary>エフェクトパラメータ（カメラのワールド座標）</summary>
        private EffectParameter effPrmCameraPosition;

        /// <summary>エフェクトパラメータ（ビュー空間でのカメラのワールド座標）</summary>
        private EffectParameter effPrmViewCameraPosition;

        /// <summary>エフェクトパラメータ（テクスチャ）</summary>
        private EffectParameter effPrmMaterialTexture;

        /// <summary>エフェクトパラメータ（反射用テクスチャ）</summary>
        private EffectParameter effPrmCubeCanvasTexture;

        /// <summary>エフェクトパラメータ（反射率）</summary>
        private EffectParameter effPrmReflectScale;

        /// <summary>ライト座標</summary>
        private EffectParameter effPrmLightPoss;

        /// <summary>ハイライトの強さ</summary>
        private EffectParameter effPrmSpecularPow;

        /// <summary>ライトカラー</summary>
        private EffectParameter effPrmLightCol0;
        /// <summary>
        /// LightCol1 and LightCol2 are the colour parameters for the second and third lights.
        /// </summary>
        private EffectParameter effPrmLightCol1;
        private EffectParameter effPrmLightCol2;

        #region プロパティ（線形補間）

        /// <summary>ピクセルシェーダーで表現するボックスのワールド座標</summary>
        public Matrix[] PixelWorld { get; set; }

        /// <summary>ワールド座標</summary>
        public Matrix World { get; set; }

        /// <summary>ビュー行列</summary>
        public Matrix View { set { view = value; } }

        /// <summary>プロジェクション行列</summary>
        public Matrix Projection { set { projection = value; } }

        /// <summary>カメラのワールド座標</summary>
        public Vector3 CameraPosition { set { cameraPosition = value; } }

        /// <summary>ビュー空間でのカメラのワールド座標</summary>
        public Vector3 ViewCameraPosition { set { viewCameraPosition = value; } }

        /// <summary>キューブテクスチャ</summary>
        public TextureCube CubeCanvasTexture { set { cubeCanvasTexture = value; } }

        /// <summary>テクスチャ</summary>
        public Texture2D Material { set { material = value; } }

        /// <summary>反射率</summary>
        public float ReflectScale { set { reflectScale = value; } }
        #endregion

        /// <summary>ライト座標</summary>
        public Vector3[] LightPoss { get; set; }

        /// <summary>ハイライト</summary>
        public float SpecularPow;

        /// <summary>ライト色</summary>
        public Color LightCol0 { get; set; }
        public Color LightCol1 { get; set; }
        public Color LightCol2 { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CommonParticleManager(Game game)
            : base(game, 100000, 2, Particle.VertexElements, Particle.SizeInBytes)
        {
        }

        /// <summary>
        /// インデックスバッファを生成する
        /// </summary>
        protected override IndexBuffer CreateIndexBuffer(int particleCount)
        {
            // Each particle gets six indices forming two triangles over its four vertices: (j,
            // j+1, j+2) and (j+2, j+1, j+3). For example, the second particle has j=4 and yields
            // 4,5,6,6,5,7.
            int numIndices = particleCount * 6;
            // The buffer size in bytes is the index count times two, because the indices are
            // 16-bit.
            IndexBuffer indexBuffer = new IndexBuffer(Game.GraphicsDevice, numIndices * sizeof(ushort), BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
            ushort[] indices = new ushort[numIndices];

            ushort j = 0;
            for (int i = 0; i < numIndices; i += 6)
            {
                indices[i + 0] = j;
                indices[i + 1] = (ushort)(j + 1);
                indices[i + 2] = (ushort)(j + 2);
                indices[i + 3] = (ushort)(j + 2);
                indices[i + 4] = (ushort)(j + 1);
                indices[i + 5] = (ushort)(j + 3);
                j += 4;
            }
            indexBuffer.SetData(indices);

            return indexBuffer;
        }

        /// <summary>
        /// ロードコンテンツ
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            //インスタンスの生成
            PixelWorld = new Matrix[5];
            // The base class must load the shader first, because every parameter lookup below
            // reads from its Effect.
            base.LoadContent("Visualizer/MirrorBall/Fx/Particle", content);

            // エフェクトパラメータを取得する。
            effPrmPixelWorld = Effect.Parameters["PixelWorld"];
            effPrmWorld = Effect.Parameters["World"];
            effPrmView = Effect.Parameters["View"];
            effPrmProjection = Effect.Parameters["Projection"];
            effPrmCameraPosition = Effect.Parameters["CameraPosition"];
            effPrmViewCameraPosition = Effect.Parameters["ViewCameraPosition"];
            effPrmMaterialTexture = Effect.Parameters["MaterialTexture"];
            effPrmCubeCanvasTexture = Effect.Parameters["CubeCanvasTexture"];
            effPrmReflectScale = Effect.Parameters["ReflectScale"];
            effPrmLightPoss = Effect.Parameters["LightPoss"];
            effPrmSpecularPow = Effect.Parameters["SpecularPow"];
            effPrmLightCol0 = Effect.Parameters["LightCol0"];
            effPrmLightCol1 = Effect.Parameters["LightCol1"];
            effPrmLightCol2 = Effect.Parameters["LightCol2"];
            // Three light positions are allocated, one for each of LightCol0, LightCol1 and
            // LightCol2.
            LightPoss = new Vector3[3];

        }

        /// <summary>
        /// 破棄する。
        /// </summary>
        public override void Dispose()
        {
            // The textures that were assigned are disposed here before the base class releases its
            // own resources.
            if (material != null)
            {
                material.Dispose();
                material = null;
            }
            if (cubeCanvasTexture != null)
            {
                cubeCanvasTexture.Dispose();
                cubeCanvasTexture = null;
            }

            base.Dispose();
        }


        /// <summary>
        /// 描画する。
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // エフェクトパラメータを供給する。
            effPrmPixelWorld.SetValue(PixelWorld);
            // Every parameter is re-sent on each Draw, so property changes apply on the next
            // frame. Draw must follow LoadContent, or these handles are null.
            effPrmWorld.SetValue(World);
            effPrmView.SetValue(view);
            effPrmProjection.SetValue(projection);
            effPrmCameraPosition.SetValue(cameraPosition);
            effPrmViewCameraPosition.SetValue(viewCameraPosition);
            effPrmMaterialTexture.SetValue(material);
            effPrmCubeCanvasTexture.SetValue(cubeCanvasTexture);
            effPrmReflectScale.SetValue(reflectScale);
            effPrmLightPoss.SetValue(LightPoss);
            effPrmSpecularPow.SetValue(SpecularPow);
            // ToVector3 keeps only RGB. Any alpha in the light colours is dropped.
            effPrmLightCol0.SetValue(LightCol0.ToVector3());
            effPrmLightCol1.SetValue(LightCol1.ToVector3());
            effPrmLightCol2.SetValue(LightCol2.ToVector3());
            // Drawing happens only after all parameters are set, so the particles use this frame's
            // values.
            base.Draw(gameTime);
        }
    }
}
