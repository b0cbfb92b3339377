/*
 * Builds volumetric fog from depth images. Three single-float render targets share one dedicated
 * depth-stencil buffer. Slot 0 receives scene depth between BeginSceneDepth and EndSceneDepth.
 * Slots 1 and 2 receive the fog volume's far and near surfaces between Begin(far) and End, with
 * DrawVolumeFogModel choosing the CW or CCW technique from that flag and reading slot 0 as
 * DepthTex0. Each begin call saves the current render target and depth buffer in shared fields for
 * its end call to restore, so begin/end pairs must not nest.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
//...................................................................................................
namespace Abi_2.Effects
{
    /// <summary>
    /// ボリュームフォグエフェクトクラス
    /// </summary>
    public class EffectVolumeFog:System.IDisposable
    {
        /// <summary>
        /// Sizes depthRenderTarget: slot 0 holds scene depth, slot 1 the far surface and slot 2 the
        /// near surface.
        /// </summary>
        const int    MaxDepthNum    = 3;
        const string PathEffectFile = "Effects/VolumeFog";


        // ゲーム
        Game game;

        // シーングラフ
        GraphicsDevice graphicsDevice;

        // エフェクト
        Effect effectVolumeFog;

        // テクニック
        EffectTechnique effTechDepthFogCW;
        /// <summary>
        /// DrawVolumeFogModel selects between these two techniques using the far flag from the last
        /// Begin.
        /// </summary>
        EffectTechnique effTechDepthFogCCW;

        // パラメーター
        EffectParameter effPrmWorld;
        /// <summary>
        /// Handles are cached once in LoadContent. Noise-related parameters are instead looked up
        /// by name on each draw.
        /// </summary>
        EffectParameter effPrmWView;
        EffectParameter effPrmWVProj;
        EffectParameter effPrmClearColor;
        EffectParameter effPrmDepthTex0;
        EffectParameter effPrmDepthTex1;
        EffectParameter effPrmFogScale;
        EffectParameter effPrmFogColor;

        // レンダーターゲット
        RenderTarget2D[] depthRenderTarget;
        /// <summary>
        /// depthBuffer is shared by all three targets. The two *BeginOld fields hold device state
        /// saved by Begin or BeginSceneDepth, and both methods overwrite the same fields.
        /// </summary>
        DepthStencilBuffer depthBuffer;
        RenderTarget2D renderTargetBeginOld;
        DepthStencilBuffer depthBufferBeginOld;

        // プロパティ
        public float FogScale { get; set; }
        public Color FogColor { get; set; }

        // その他
        bool far;
        /// <summary>
        /// noisePow is written only through the NoisePow setter and stays 0 until that is called.
        /// </summary>
        float noisePow;
        /// <summary>
        /// Entry 0 is a fixed full-screen quad with UVs 0..1, used to fill slot 0. Entry 1 gets new
        /// UVs on each Update and is drawn by DrawNoise.
        /// </summary>
        FillRectPrimitive[] fillRectPrims;


        /// <summary>
        /// Only the target array is allocated here. The targets themselves are created in
        /// LoadContent at the size given there, so LoadContent must run first.
        /// </summary>
        public EffectVolumeFog(Game game)
        {
            this.game = game;
            this.graphicsDevice = game.GraphicsDevice;

            // レンダーターゲット
            depthRenderTarget = new RenderTarget2D[MaxDepthNum];

            // 初期化
            FogScale = 1.0f;
            FogColor = Color.Black;
        }


        /// <summary>
        /// リソースをロードする。
        /// </summary>
        public void LoadContent(ContentManager content, int width, int height)
        {
            // エフェクト読み込み
            effectVolumeFog = content.Load<Effect>(PathEffectFile);

            // エフェクトパラメーター
            effTechDepthFogCW = effectVolumeFog.Techniques["DepthFogCW"];
            effTechDepthFogCCW = effectVolumeFog.Techniques["DepthFogCCW"];

            // エフェクトパラメーター
            effPrmWorld = effectVolumeFog.Parameters["World"];
            effPrmWView = effectVolumeFog.Parameters["WView"];
            effPrmWVProj = effectVolumeFog.Parameters["WVProj"];
            effPrmClearColor = effectVolumeFog.Parameters["ClearColor"];
            effPrmDepthTex0 = effectVolumeFog.Parameters["DepthTex0"];
            effPrmDepthTex1 = effectVolumeFog.Parameters["DepthTex1"];
            effPrmFogScale = effectVolumeFog.Parameters["FogScale"];
            effPrmFogColor = effectVolumeFog.Parameters["FogColor"];

            // 深度レンダーターゲット1〜
            for(int i=0;i<depthRenderTarget.Length;i++){
                // SurfaceFormat.Single stores one 32-bit float per pixel, which can hold values
                // such as the 10000 written when slot 0 is cleared.
                depthRenderTarget[i] = new RenderTarget2D(graphicsDevice, 
                                                          width, height, 1, SurfaceFormat.Single);

            }
            // 深度ステンシル
            depthBuffer = new DepthStencilBuffer(graphicsDevice, 
                                                 width, height, 
                                                 graphicsDevice.DepthStencilBuffer.Format);

            // 2D描画プリミティブ
            fillRectPrims    = new FillRectPrimitive[2];
            // The full-screen quad spans clip space -1..1 with UVs 0..1.
            fillRectPrims[0] = new FillRectPrimitive(game, 1);
            fillRectPrims[0].SetVertexData(-1.0f, -1.0f, 1.0f, 1.0f, 
                                            0.0f, 0.0f, 1.0f, 1.0f, 
                                            Color.White);
            fillRectPrims[1] = new FillRectPrimitive(game, 3);
        }


        /// <summary>
        /// リソースを解放する。
        /// </summary>
        public void Dispose()
        {
            // 2D描画プリミティブ
            for(int i=0;i<fillRectPrims.Length;i++){
                // Each entry is set to null after disposal, so a repeated Dispose skips it.
                if(fillRectPrims[i] != null){
                    fillRectPrims[i].Dispose();
                    fillRectPrims[i] = null;
                }
            }

            //  レンダーターゲット
            if(depthBuffer != null){
                depthBuffer.Dispose();
                depthBuffer = null;
            }
            // 深度レンダーターゲット1〜
            for(int i=0;i<depthRenderTarget.Length;i++){
                if(depthRenderTarget[i] != null){
                    depthRenderTarget[i].Dispose();
                    depthRenderTarget[i] = null;
                }
            }

            // エフェクト
            if (effectVolumeFog != null){
                effectVolumeFog.Dispose();
                effectVolumeFog = null;
            }
        }


        /// <summary>
        /// 描画前の計算を行う。
        /// </summary>
        public void Update(Vector2 uv0, Vector2 uv1)
        {
            fillRectPrims[1].Flip();
            // The noise quad stays full-screen while its UVs run from uv0 to uv1. For example, uv0
            // = (0.5, 0) and uv1 = (1.5, 1) sample the noise shifted half a texture to the right.
            fillRectPrims[1].SetVertexData(-1.0f, -1.0f, 1.0f, 1.0f, 
                                           uv0.X, uv0.Y, uv1.X, uv1.Y, Color.White);
        }


        /// <summary>
        /// カメラ深度描画の開始
        /// </summary>
        public void Begin(bool far)
        {
            // Stored so that DrawVolumeFogModel draws with the CW technique for the far pass and
            // the CCW technique for the near pass.
            this.far = far;

            // レンダーターゲット切り替え
            renderTargetBeginOld = (RenderTarget2D)(graphicsDevice.GetRenderTarget(0));
            depthBufferBeginOld  = graphicsDevice.DepthStencilBuffer;
            // far writes slot 1 (FogFarTexture) and near writes slot 2 (FogNearTexture). Depth is
            // cleared to 0 for the far pass and to 1 for the near pass.
            graphicsDevice.SetRenderTarget(0, depthRenderTarget[far ? 1 : 2]);
            graphicsDevice.DepthStencilBuffer = depthBuffer;
            graphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer,
                                 Color.Black, far ? 0 : 1, 0);
        }


        /// <summary>
        /// カメラ深度描画の終了
        /// </summary>
        public void End(bool far)
        {
            // The far argument is not read here. What gets restored is whatever the most recent
            // Begin or BeginSceneDepth saved.
            graphicsDevice.SetRenderTarget(0, renderTargetBeginOld);
            graphicsDevice.DepthStencilBuffer = depthBufferBeginOld;    
        }


        /// <summary>
        /// シーンの深度描画開始
        /// </summary>
        public void BeginSceneDepth()
        {
            // レンダーターゲット切り替え
            renderTargetBeginOld = (RenderTarget2D)(graphicsDevice.GetRenderTarget(0));
            depthBufferBeginOld  = graphicsDevice.DepthStencilBuffer;
            graphicsDevice.SetRenderTarget(0, depthRenderTarget[0]);
            graphicsDevice.DepthStencilBuffer = depthBuffer;

            // 画面内クリア
            effPrmClearColor.SetValue(new Vector4(10000.0f, 0, 0, 1.0f));
            fillRectPrims[0].Draw(effectVolumeFog, effectVolumeFog.Techniques["Clear"], 0);
            // The depth buffer is cleared after the quad, so scene geometry depth-tests against a
            // fresh value of 1.
            graphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
        }


        /// <summary>
        /// シーンの深度描画終了
        /// </summary>
        public void EndSceneDepth()
        {
            graphicsDevice.SetRenderTarget(0, renderTargetBeginOld);
            graphicsDevice.DepthStencilBuffer = depthBufferBeginOld;    
        }
        


        /// <summary>
        /// ボリュームフォグモデルの描画
        /// </summary>
        public void DrawVolumeFogModel(Model model, 
                                       Matrix world, Matrix view, Matrix projection, 
                                       Texture2D noise, Vector2 uvOfs)
        {
            // エフェクトパラメーター
            effPrmWorld.SetValue(world);
            // Matrices are multiplied on the CPU in row-vector order: world, then view, then
            // projection.
            effPrmWView.SetValue(world*view);
            effPrmWVProj.SetValue(world*view*projection);
            // Scene depth is read from slot 0, so BeginSceneDepth and EndSceneDepth must already
            // have run for this frame.
            effPrmDepthTex0.SetValue(depthRenderTarget[0].GetTexture());
            // EnumNoise is true only when a noise texture is given, but TexNoise is set either
            // way, including to null.
            effectVolumeFog.Parameters["EnumNoise"].SetValue(noise != null);
            effectVolumeFog.Parameters["TexNoise"].SetValue(noise);
            effectVolumeFog.Parameters["UvOffset"].SetValue(uvOfs);
            effectVolumeFog.Parameters["NoisePow"].SetValue(noisePow);

            // テクニック描画
            effectVolumeFog.CurrentTechnique = far ? effTechDepthFogCW : effTechDepthFogCCW;
            effectVolumeFog.Begin();
            EffectPass pass = effectVolumeFog.CurrentTechnique.Passes[0];
            pass.Begin();

            // モデル描画
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                ModelMesh mesh = model.Meshes[i];
                // Each mesh binds its own index buffer, and each part then binds its vertex
                // declaration and stream.
                graphicsDevice.Indices = mesh.IndexBuffer;

                for (int j = 0; j < mesh.MeshParts.Count; j++)
                {
                    // メッシュパート
                    ModelMeshPart part = mesh.MeshParts[j];

                    // Parts with no vertices are skipped, so no draw call is issued for them.
                    if (part.NumVertices > 0)
                    {
                        graphicsDevice.VertexDeclaration = part.VertexDeclaration;
                        graphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer,
                                                             part.StreamOffset, part.VertexStride);
                        // BaseVertex is added to every index, and StartIndex and PrimitiveCount
                        // select this part's triangles.
                        graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                             part.BaseVertex, 0,
                                                             part.NumVertices,
                                                             part.StartIndex, part.PrimitiveCount);
                    }
                }
            }

            // テクニック終了
            pass.End();
            // The pass ends before the effect, undoing the Begin calls in reverse order.
            effectVolumeFog.End();
        }


        /// <summary>
        /// ノイズテクスチャの描画
        /// </summary>
        public void DrawNoise(Texture2D noise)
        {
            // The noise is drawn through fillRectPrims[1], whose UVs were set by the last Update.
            // NoisePow is 0 unless the setter has been called.
            effectVolumeFog.Parameters["TexNoise"].SetValue(noise);
            effectVolumeFog.Parameters["NoisePow"].SetValue(noisePow);
            fillRectPrims[1].Draw(effectVolumeFog, effectVolumeFog.Techniques["Noise"], 0);
        }

        /// <summary>
        /// ノイズのパワーを設定する
        /// </summary>
        public float NoisePow
        {
            set { noisePow = value; }
        }

        public Texture2D FogNearTexture
        {
            // The near surface is slot 2, written by Begin(false).
            get { return depthRenderTarget[2].GetTexture(); }
        }

        public Texture2D FogFarTexture
        {
            // The far surface is slot 1, written by Begin(true).
            get { return depthRenderTarget[1].GetTexture(); }
        }

    }
}
