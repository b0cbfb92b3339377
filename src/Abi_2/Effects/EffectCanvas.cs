/*
 * Renders a painterly canvas effect. A fixed set of random short slanted white lines is drawn once
 * into a 256×256 render surface. A full-screen quad then blends it with the colour and Lambert
 * textures captured by a Lambert helper, using the "Canvas" effect. Call the methods in this
 * order: construct, LoadContent, then each frame Update, BeginColorInfo/EndColorInfo and
 * BeginLambertInfo/EndLambertInfo around scene drawing, and finally Draw. Update only moves the
 * line texture's sampling offset to a new random spot every 100 ms, so the strokes jump in steps
 * while their geometry stays the same.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using System;
using Abi_2_Library.Graphics;

namespace Abi_2.Effects
{
    /// <summary>
    /// Canvasエフェクトクラス
    /// </summary>
    public class EffectCanvas : IDisposable
    {
        /// <summary>
        /// The same string is used as the content asset name and as the name of the compositing
        /// technique.
        /// </summary>
        const string PathEffectFile = "Canvas";

        // ゲーム
        Game game;

        // ランダム変数
        Random rand;

        // シーングラフ
        GraphicsDevice graphicsDevice;
        // ランバートエフェクト
        Lambert lambert;

        // エフェクト
        Effect effect;
        // エフェクト-テクニック
        EffectTechnique effTechCanvas;

        // レンダーターゲット
        RenderSurface rtCanvasLine;

        // マップサイズ
        int mapSize;

        // ラインの数
        int lineNum;

        // ラインの更新間隔
        float lineUpdateTime;
        /// <summary>
        /// Both values are in milliseconds: lineUpdateTime accumulates elapsed time, and
        /// lineUpdateDelay is the interval between offset changes.
        /// </summary>
        float lineUpdateDelay;

        // ラインの角度
        float lineAngleRadian;
        /// <summary>
        /// Each line's angle is the 225° base plus up to ±2.5°, because the 5° spread is multiplied
        /// by a value in [-0.5, 0.5). lineLength is the maximum length in 0..1 canvas units.
        /// </summary>
        float lineBlurAngleRadian;
        float lineLength;

        // UV差分値
        Vector2 lineSampleOfs;

        // ライン更新フラグ
        bool lineUpdate;

        // 頂点データ
        CustomSimplePrimitive<VertexPositionColor> custSimplePrimitive;
        /// <summary>
        /// Holds 2 * lineNum * 5 entries: each line is written five times with two endpoints per
        /// copy, so 1024 lines give 10240 vertices.
        /// </summary>
        VertexPositionColor[] vertices;

        // 2D平面描画プリミティブ
        FillRectPrimitive fillRectPrim;


        /// <summary>
        /// Only parameters are set here. Random, the effect and every GPU resource are created in
        /// LoadContent, which must run before Update or Draw.
        /// </summary>
        public EffectCanvas(Game game)
        {
            this.game = game;
            this.graphicsDevice = game.GraphicsDevice;

            // パラメータ初期化
            mapSize       = 256;

            lineUpdateDelay = 100.0f;
            lineUpdateTime  = 0.0f;
            lineNum         = 1024*1;
            lineAngleRadian = MathHelper.ToRadians(225);
            lineBlurAngleRadian = MathHelper.ToRadians(5);
            lineLength      = 0.35f;
            lineUpdate      = true;
        }


        /// <summary>
        /// リソースをロードする
        /// </summary>
        /// <param name="content">コンテントマネージャー</param>
        public void LoadContent(ContentManager content)
        {
            // ランダム変数
            rand = new Random();

            // シェーダーファイル読み込み
            effect  = game.Content.Load<Effect>(PathEffectFile);

            // エフェクトパラメーター
            effTechCanvas  = effect.Techniques[PathEffectFile];

            // 頂点データ作成
            GenerateVertices();


            // ランバートエフェクトロード
            lambert = new Lambert(game);
            // GenerateVertices already ran above, so rand is created before the vertex generation
            // needs it.
            lambert.LoadContent(content);

            // 2D平面描画プリミティブ
            fillRectPrim = new FillRectPrimitive(game, 1);
            // The quad spans clip space -1..1 with UVs 0..1, so it covers the whole current
            // target.
            fillRectPrim.SetVertexData(-1.0f, -1.0f, 1.0f, 1.0f, 
                                        0.0f, 0, 1.0f, 1.0f, Color.White);
        }


        /// <summary>
        /// 頂点データ作成
        /// </summary>
        private void GenerateVertices()
        {
            // 初頂点複合プリミティブ,頂点数はライン毎に5個
            custSimplePrimitive = new CustomSimplePrimitive<VertexPositionColor>(
                                                        game, 1,
                                                        VertexPositionColor.VertexElements,
                                                        VertexPositionColor.SizeInBytes,
                                                        2 * lineNum * 5);

            // キャンバス・ラインレンダーターゲット（専用レンダーターゲット）
            rtCanvasLine = new RenderSurface(
                                        graphicsDevice,
                                        mapSize, mapSize);

            // 頂点リスト作成
            vertices = new VertexPositionColor[2 * lineNum * 5];

            // ブラー表現　上下左右位置調整
            Vector2[] sampleOfs = new Vector2[5]{
                    new Vector2(0, 0),
                    new Vector2(-1, 0), new Vector2(1, 0),
                    new Vector2(0, -1), new Vector2(0, 1)
            };

            // ライン消線頂点データ
            int vlast = 0;
            // Each iteration builds one line and writes 10 vertices, so i and vlast advance
            // together and the loop runs lineNum times.
            for (int i = 0; i < vertices.Length; i += 10)
            {
                // ランダム位置
                Vector2 randPos = new Vector2((float)rand.NextDouble(), (float)rand.NextDouble());
                // 3次元方向
                float lineRadian = lineAngleRadian + lineBlurAngleRadian * ((float)rand.NextDouble()-0.5f);
                // At 225° the direction is about (-0.71, 0.71) in canvas units with y downward,
                // which after the y flip below points toward the lower left of the surface.
                Vector2 lineDir = new Vector2((float)Math.Sin(lineRadian), 
                                              -(float)Math.Cos(lineRadian));
                // 長さ
                float len = (float)rand.NextDouble() * lineLength;

                // 線開始と終了位置
                Vector2 posStart = randPos;
                // The end point can fall outside 0..1, and such segments are clipped at the
                // surface edge.
                Vector2 posEnd   = randPos + lineDir * len;

                // 各ステップ毎に線開始位置と終了位置の微調整を行うと共に
                // 頂点データを代入する
                for (int j = 0; j < 5;j++ )
                {
                    // Both endpoints shift by the same sampleOfs entry, and entry 0 leaves the
                    // line in place.
                    Vector2 lStart   = posStart + sampleOfs[j];
                    Vector2 lEnd     = posEnd + sampleOfs[j];

                    // Canvas coordinates (0..1, y down) become clip space: (x*2-1, (1-y)*2-1). For
                    // example, (0.25, 0.25) becomes (-0.5, 0.5).
                    vertices[vlast]    = new VertexPositionColor(
                                                              new Vector3(
                                                              lStart.X * 2 - 1,
                                                              (1 - lStart.Y) * 2 - 1, 0), 
                                                              Color.White);
                    vertices[vlast + 1] = new VertexPositionColor(
                                                              new Vector3(
                                                              lEnd.X * 2 - 1,
                                                              (1 - lEnd.Y) * 2 - 1, 0),
                                                              Color.White);
                    vlast += 2;
                }
            }//for(i)

        }


        /// <summary>
        /// 解放処理
        /// </summary>
        public void Dispose()
        {
            // 2D平面描画プリミティブ
            if (fillRectPrim != null)
            {
                fillRectPrim.Dispose();
            }

            // ランバートエフェクト
            if (lambert != null)
            {
                lambert.Dispose();
                // The field is set to null after disposal, so a later Dispose call skips it.
                lambert = null;
            }

            // 専用レンダーターゲット
            if (rtCanvasLine != null)
            {
                rtCanvasLine.Dispose();
                rtCanvasLine = null;
            }

            // 複合クラスの解放
            if (custSimplePrimitive != null)
            {
                custSimplePrimitive.Dispose();
                custSimplePrimitive = null;
            }

            // シェーダーの解放
            if (effect != null)
            {
                effect.Dispose();
                effect = null;
            }
        }


        /// <summary>
        /// アップデート処理
        /// </summary>
        /// <param name="gameTime">ゲーム時間</param>
        public void Update(GameTime gameTime)
        {
            //　時間毎にラインを更新
            lineUpdateTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // A while loop instead of an if lets one long frame use up several intervals. With 350
            // ms accumulated and a 100 ms delay, the loop picks three offsets and carries 50 ms
            // over. Because the test is strict, exactly 100 ms does not trigger yet.
            while (lineUpdateTime > lineUpdateDelay)
            {
                lineUpdateTime -= lineUpdateDelay;
                // A new offset in [0,1) on both axes, sent as TexCanvasUV_Ofs in Draw. Only the
                // last one chosen in a frame is used.
                lineSampleOfs = new Vector2((float)rand.NextDouble(), (float)rand.NextDouble());
            }
        }

 
        /// <summary>
        /// 色情報の始動処理
        /// </summary>
        public void BeginColorInfo()
        {
            // The clear comes after the Lambert call, so it applies to whatever render target that
            // call leaves bound.
            lambert.BeginColorInfo();
            // クリア
            graphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
        }


        /// <summary>
        /// 色情報の終了状態にする
        /// </summary>
        public void EndColorInfo()
        {
            lambert.EndColorInfo();
        }


        /// <summary>
        /// ランバート情報の始動
        /// </summary>
        public void BeginLambertInfo()
        {
            // As in BeginColorInfo, the clear follows the Lambert call and hits the target it
            // binds.
            lambert.BeginLambertInfo();
            // クリア
            graphicsDevice.Clear(Color.Black);
        }


        /// <summary>
        /// ランバート情報を終了状態にする
        /// </summary>
        public void EndLambertInfo()
        {
            lambert.EndLambertInfo();
        }

 
        /// <summary>
        /// 描画処理
        /// </summary>
        public void Draw()
        {
            // ライン更新で消線
            if (lineUpdate == true)
            {
                // The flag is cleared before drawing, so the lines are rendered only on the first
                // Draw. rtCanvasLine keeps the result for later frames.
                lineUpdate = false;
                // 消線処理
                // レンダーターゲット切り替え
                rtCanvasLine.Begin();
                // クリア
                graphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);
                // A LineList takes two vertices per primitive, so Length / 2 = 5120 segments are
                // drawn.
                custSimplePrimitive.DrawUserPrimitives(effect, effect.Techniques["CanvasLine"],
                        PrimitiveType.LineList, vertices, vertices.Length / 2);
   
                // レンダーターゲットを戻し
                rtCanvasLine.End();
             }

            // 画面内をクリア
            graphicsDevice.Clear(Color.Black);

            // カラー情報ランバート情報ラインを合成し描画
            // カラー情報のテクスチャを指定
            effect.Parameters["TexColorInfo"].SetValue(lambert.GetColorInfoTexture());

            // ランバート情報のテクスチャを指定
            effect.Parameters["TexLambert"].SetValue(lambert.GetLambertTexture());

            // ライン情報のテクスチャを指定
            effect.Parameters["TexCanvas"].SetValue(rtCanvasLine.GetTexture());

            // UV位置を指定
            effect.Parameters["TexCanvasUV_Scl"].SetValue(4.0f);
            // Until Update has picked an offset, this is the default (0, 0).
            effect.Parameters["TexCanvasUV_Ofs"].SetValue(lineSampleOfs);

            // 平面の描画
            fillRectPrim.Draw(effect, effTechCanvas, 0);
        }
    }
}
