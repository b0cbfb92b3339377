/*
 * Builds a cross-filter glow from a rendered scene in three chained stages and draws it as a
 * full-screen rectangle. Generate copies the brightness settings into the brightness stage and
 * runs it on the input texture. Bloom then works on that stage's back-buffer texture, and the
 * cross filter on the bloom result. Draw binds the cross-filter texture to the effect's Texture
 * parameter and renders the Finish technique, so Generate must run before Draw whenever the glow
 * should reflect a new frame. Dispose releases the stages and the GPU resources the constructor
 * created.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace Abi_2.Effects
{
    //-------------------------------
    // HDRテクスチャからクロスフィルターテクスチャを生成する
    //-------------------------------
    public class EffectCrossFilter : IDisposable
    {
        //--------------------------------
        // デフォルト定数
        //--------------------------------
        const string PathEffectFile = "Effects/EffectCrossFilter";				// エフェクトファイル

        /// <summary>
        /// The default is five bloom stages. BloomNum only accepts a change while the object is not
        /// yet loaded.
        /// </summary>
        public const int DefaultBloomNum = 5;									// ブルーム段数
        public const int DefaultSampleCount = 15;								// サンプリング数
        public const float DefaultShrinkHDR = 1.0f;								// HDRレンダーターゲット用シュリンク
        public const float DefaultShrinkBloom = 0.25f;							// ブルーム用シュリンク
        public const float DefaultToneScale = 1.0f;								// 明順応・暗順応用係数
        public const float DefaultOriginalBrightScale = 10.0f;					// 元のターゲットの輝度に対する係数
        public const float DefaultMinBrightR = 5.0f;							// 最低限の輝度値の変化
        public const float DefaultMinBrightG = 5.0f;
        public const float DefaultMinBrightB = 5.0f;



        //--------------------------------
        // オブジェクト
        //--------------------------------
        Game game;									// ゲームのメインオブジェクト
        GraphicsDevice graphicsDevice;				// デバイス

        // 初期化済みフラグ
        bool loaded;								// 初期化しているか

        // ブルーム段数
        int bloomNum;								// ブルーム段数

        // エフェクト・テクニック・パラメータ
        Effect effectCrossFilter;					// クロスフィルターエフェクト
        EffectTechnique effTechFinish;				// テクニック：最終出力
        EffectParameter effPrmTexture;				// パラメータ：テクスチャ

        // シーン、HDRテクスチャ、ロングフェーズ、深度
        RenderTarget2D renderTargetScene;			// シーン
        DepthStencilBuffer depthHDR;				// HDRテクスチャ用深度ステンシルバッファ

        // 最低輝度
        Vector3 minBright;							// 最低限の輝度

        // 明暗順応？用係数
        float toneScale;							// 明暗順応巣用係数

        // 成分抽出(輝度)
        Bright bright;								// 輝度クラス

        // ブルーム
        Bloom bloom;								// ブルーム

        // クロスフィルター
        CrossFilter crossFilter;					// クロスフィルター

        // 四角形プリミティブ
        FillRectPrimitive fillRectPrim;				// 画面全体の四角形



        //--------------------------------
        // プロパティ
        //--------------------------------

        // ブルーム段数プロパティ
        public int BloomNum {
            get { return bloomNum; }
            set {
                // A change is accepted only before the constructor sets loaded, and only for
                // positive values. After that the stage count is fixed and later assignments are
                // silently ignored.
                if(!loaded && value > 0) {
                    bloomNum = value;
                }
            }
        }

        // 出力に使うブルームの数
        public int BloomCount {
            get { return bloom.BloomCount; }
            // The value is clamped to 1..BloomNum and forwarded to the bloom stage. With BloomNum
            // 5, a value of 0 becomes 1 and 9 becomes 5.
            set { bloom.BloomCount = Math.Min(BloomNum, Math.Max(1, value)); }
        }

        // サンプリング数プロパティ
        public int SampleCount { get; set; }

        // クロスフィルター用サンプリング数プロパティ
        public int CrossFilterSampleCount {
            set { crossFilter.SampleCount = value; }
        }

        // HDRバッファの幅プロパティ
        public int HDRWidth { get; private set; }

        // HDRバッファの高さプロパティ
        public int HDRHeight { get; private set; }

        // ブルーム用サンプリング数プロパティ
        public int BloomSampleCount {
            get { return bloom.SampleCount; }
            set { bloom.SampleCount = value; }
        }

        // 最低限の輝度プロパティ
        public Vector3 MinBright {
            get { return minBright; }
            set { minBright = value; }
        }

        // ブルーム用サンプリング時のサンプリング範囲係数プロパティ
        public float BloomSampleRangeScale {
            set { bloom.SampleRangeScale = value; }
        }

        // クロスフィルター用シャフトを引くためのpow値プロパティ
        public float ShaftPow {
            set { crossFilter.ShaftPow = value; }
        }

        // 明暗順応巣用係数
        public float ToneScale {
            get { return toneScale; }
            set { toneScale = value; }
        }

        // 輝度に対する係数
        public float OriginalBrightScale { get; set; }



        //--------------------------------
        // コンストラクタ
        //--------------------------------
        public EffectCrossFilter(Game game, ContentManager content, int hdrWidth,  int hdrHeight, int blmWidth, int blmHeight, int crsWidth, int crsHeight)
        {
            this.game = game;
            this.graphicsDevice = game.GraphicsDevice;
            this.HDRWidth = hdrWidth;
            this.HDRHeight = hdrHeight;
            Viewport viewport = this.graphicsDevice.Viewport;

            // loaded stays false until the end of the constructor, so the BloomNum default
            // assigned below is accepted; setting loaded to true at the end freezes the stage
            // count.
            loaded = false;


            // Each stage gets its own size: brightness runs at the HDR size, while bloom and the
            // cross filter use the sizes passed in.
            this.bright = new Bright(game, false, hdrWidth, hdrHeight);
            this.bloom = new Bloom(game, blmWidth, blmHeight);
            this.crossFilter = new CrossFilter(game, crsWidth, crsHeight, 4, 2);

            
            // デフォルト値を設定
            BloomNum = DefaultBloomNum;
            SampleCount = DefaultSampleCount;
            MinBright = new Vector3(DefaultMinBrightR, DefaultMinBrightG, DefaultMinBrightB);
            OriginalBrightScale = DefaultOriginalBrightScale;
            ToneScale = DefaultToneScale;




            if(loaded) {
                return;
            }



            // レンダーターゲットを作成
            renderTargetScene = new RenderTarget2D(graphicsDevice, HDRWidth, HDRHeight, 1, SurfaceFormat.Color);

            // エフェクト・テクニック・パラメータを取得
            effectCrossFilter = content.Load<Effect>(PathEffectFile);
            // Looked up once here so Draw does no string lookups; Texture receives the
            // cross-filter output on every Draw.
            effTechFinish = effectCrossFilter.Techniques["Finish"];
            effPrmTexture = effectCrossFilter.Parameters["Texture"];

            // 深度ステンシルバッファを作成
            depthHDR = new DepthStencilBuffer(graphicsDevice, HDRWidth, HDRHeight, graphicsDevice.DepthStencilBuffer.Format);



            // 四角形プリミティブを作成
            fillRectPrim = new FillRectPrimitive(game, 1);
            // The single rectangle is set up once, white, with full 0..1 texture coordinates, and
            // Draw reuses it every call.
            fillRectPrim.SetVertexData(
                -1,							// x
                -1,							// y
                1,							// width
                1,							// height

                0, 							// tx
                0, 							// ty
                1, 							// tw
                1, 							// th

                Color.White);				// 色



            loaded = true;
        }


        //--------------------------------
        // Disposeイベント
        //--------------------------------
        public void Dispose()
        {
            // Each member is disposed only if present and then nulled, so a second call finds
            // nothing left to release.
            if(fillRectPrim != null) {
                fillRectPrim.Dispose();
                fillRectPrim = null;
            }

            if(depthHDR != null) {
                depthHDR.Dispose();
                depthHDR = null;
            }

            if(effectCrossFilter != null) {
                effectCrossFilter.Dispose();
                effectCrossFilter = null;
            }

            if(renderTargetScene != null) {
                renderTargetScene.Dispose();
                renderTargetScene = null;
            }

            if(crossFilter != null) {
                crossFilter.Dispose();
                crossFilter = null;
            }

            if(bloom != null) {
                bloom.Dispose();
                bloom = null;
            }

            if(bright != null) {
                bright.Dispose();
                bright = null;
            }
        }






        //--------------------------------
        // クロスフィルター生成
        //--------------------------------
        public void Generate(Texture2D texture, Vector2? offset)
        {
            // 輝度生成
            this.bright.OriginalBrightScale = this.OriginalBrightScale;
            // The settings are copied into the brightness stage on every call, so property changes
            // take effect on the next Generate.
            this.bright.MinBright = this.MinBright;
            // The order matters because each stage reads the previous stage's result. The
            // brightness back buffer goes to bloom together with the optional offset, and the
            // bloom texture then feeds the cross filter.
            this.bright.Generate(texture);


            // ブルーム生成
            this.bloom.Generate(this.bright.GetBackBufferTexture(), offset);


            // クロスフィルター生成
            this.crossFilter.Generate(this.bloom.GetTexture());
        }



        //--------------------------------
        // クロスフィルター描画
        //--------------------------------
        public void Draw()
        {
            // テクスチャをセット
            effPrmTexture.SetValue(this.crossFilter.GetTexture());

            // 最終出力
            fillRectPrim.Draw(effectCrossFilter, effTechFinish, 0);
        }



    }
}
