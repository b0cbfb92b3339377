/*
 * Renders a scene into an offscreen surface, pulls out its brightest parts, blurs them and
 * composites the blur back over the scene in a full-screen pass. The constructor builds the Bright
 * and Bloom helpers at the bloom resolution and stores the settings. LoadContent must run next,
 * and only once, to create the surface, the effect and the full-screen quad; after that BloomNum
 * can no longer change. Each frame the caller brackets scene drawing with Begin and End, and End
 * runs extraction, blur, a clear and the Finish pass in that fixed order. Generate and Draw form a
 * second path that takes any texture as input.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Abi_2_Library.Graphics;

namespace Abi_2.Effects
{
    /// <summary>
    /// Bloom, HDRを生成する.
    /// </summary>
    public class EffectHDR : IDisposable
    {
        /// <summary>
        /// リソース名
        /// </summary>
        private const String PathEffectFile = "Effects/EffectHDR";

        public const int MaxSampleCount = 15;

        // ぼかしのデフォルト値
        public const Int32 DefaultBloomNum = 5;
        /// <summary>
        /// Applied in the constructor through the BloomCount setter, which clamps it to the range 1
        /// to BloomNum; with the default BloomNum of 5 it stays 2.
        /// </summary>
        public const Int32 DefaultBloomCount = 2;
        public const Int32 DefaultSampleCount = 15;

        public const Single DefaultShrinkHDR = 1.0f;
        public const Single DefaultShrinkBloom = 0.25f;

        // 色合わせ
        public const Single DefaultToneScale = 1.0f;
        public const Single DefaultBloomScale = 1.0f;

        // 抽出用
        public const Single DefaultOriginalBrightScale = 10.0f;
        /// <summary>
        /// Per-channel thresholds packed into MinBright by the constructor. They are copied into
        /// the Bright helper before every extraction, so later changes to MinBright apply on the
        /// next frame.
        /// </summary>
        public const Single DefaultMinBrightR = 5.0f;
        public const Single DefaultMinBrightG = 5.0f;
        public const Single DefaultMinBrightB = 5.0f;

        // アプリケーション
        private Game game;

        // グラフィックデバイス
        private GraphicsDevice graphicsDevice;

        // 初期化済みフラグ
        private Boolean loaded;

        // ぼかしの数
        private Int32 bloomNum = DefaultBloomNum;

        // シェーダ
        private Effect effectHDR;

        // エフェクト用 テクニック
        private EffectTechnique effTechFinish;

        // エフェクト用 パラメータ
        private EffectParameter effPrmInputTexture;
        private EffectParameter effPrmBloomTexture;
        private EffectParameter effPrmToneScale;
        private EffectParameter effPrmBloomScale;
        
        // エフェクト用 レンダーサーフェイス
        private RenderSurface rsHDR;

        // パラメータ
        private Vector3 minBright;// 明るさを抽出する閾値
        /// <summary>
        /// Both scales reach the shader only in DrawHDR. Draw sets BloomScale to a literal 1
        /// instead, so this field has no effect on that path.
        /// </summary>
        private Single toneScale;// 色合わせ用定数
        private Single bloomScale;// 色合わせ用定数

        // エフェクトのハンドル
        private Bright bright;// 明るさ抽出
        private Bloom bloom;// ぼかし
        private SpriteBatch spriteBatch;// スプライトバッチ

        private FillRectPrimitive fillRectPrim;// 矩形用プリミティブ

        /// <summary>
        /// ぼかし効果を与える回数 保存メモリ数.
        /// (0以下未設定可能.)
        /// </summary>
        public Int32 BloomNum
        {
            get { return bloomNum; }
            // This value only bounds the BloomCount clamp and is never passed to the Bloom helper
            // in this class. For example, assigning 0 or assigning any value after LoadContent
            // leaves the previous value, such as 5, in place.
            set
            {
                // 初期化完了後の変更不可能、0以下の値は設定不可
                if (!loaded && value > 0)
                {
                    bloomNum = value;
                }
            }
        }

        /// <summary>
        /// ぼかしの処理回数.
        /// [1～BloomNum]
        /// </summary>
        public Int32 BloomCount
        {
            get { return bloom.BloomCount; }
            // Clamped to the range 1 to BloomNum before it is forwarded. With BloomNum 5, a value
            // of 0 becomes 1 and a value of 9 becomes 5. The getter and setter both go through
            // bloom, so they need the Bloom helper to exist, and they fail once Dispose has set it
            // to null.
            set { bloom.BloomCount = Math.Min(BloomNum, Math.Max(1,value)); }
        }

        /// <summary>
        /// ぼかしサンプリング数.
        /// </summary>
        public Int32 SampleCount
        {
            get { return bloom.SampleCount; }
            // Forwarded unchanged, with no clamping in this class.
            set { bloom.SampleCount = value; }
        }

        /// <summary>
        /// ぼかし時のサンプリング範囲の比率.
        /// </summary>
        public float SampleRangeScale
        {
            get { return bloom.SampleRangeScale; }
            set { bloom.SampleRangeScale = value; }
        }

        /// <summary>
        /// HDR用テクスチャの幅.
        /// (保存のみ)
        /// </summary>
        public Int32 HDRWidth { get; private set; }

        /// <summary>
        /// HDR用テクスチャの高さ.
        /// (保存のみ)
        /// </summary>
        public Int32 HDRHeight { get; private set; }

        /// <summary>
        /// Bloom用テクスチャの幅.
        /// (保存のみ)
        /// </summary>
        public Int32 BloomWidth { get; private set; }

        /// <summary>
        /// Bloom用テクスチャの高さ.
        /// (保存のみ)
        /// </summary>
        public Int32 BloomHeight { get; private set; }

        /// <summary>
        /// 明るさの抽出下限.
        /// </summary>
        public Vector3 MinBright
        {
            get { return minBright; }
            set { minBright = value; }
        }

        /// <summary>
        /// トーンスケール.
        /// </summary>
        public Single ToneScale
        {
            get { return toneScale; }
            set { toneScale = value; }
        }

        /// <summary>
        /// ブルームスケール.
        /// </summary>
        public Single BloomScale
        {
            get { return bloomScale; }
            set { bloomScale = value; }
        }

        /// <summary>
        /// オリジナルのBrightに対する掛け合わせ値.
        /// </summary>
        public Single OriginalBrightScale { get; set; }
        
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="game">ゲームクラス</param>
        /// <param name="hdrWidth">HDR用テクスチャの幅</param>
        /// <param name="hdrHeight">HDR用テクスチャの高さ</param>
        /// <param name="blmWidth">ブルーム用テクスチャ幅</param>
        /// <param name="blmHeight">ブルーム用テクスチャ高さ</param>
        public EffectHDR(Game game, int hdrWidth, int hdrHeight, int blmWidth, int blmHeight)
        {
            // fieldのリファレンス取得
            this.game = game;
            // The device is captured here. LoadContent later reads its current depth-stencil
            // format when it builds the HDR surface.
            graphicsDevice = game.GraphicsDevice;
            Viewport viewport = graphicsDevice.Viewport;

            // 初期化フラグ
            loaded = false;

            // モジュール初期化
            bright = new Bright(game, false, blmWidth, blmHeight);
            // Both helpers are sized to the bloom resolution, not the HDR one. They must exist
            // before the property defaults below run, because BloomCount and SampleCount read and
            // write through bloom.
            bloom = new Bloom(game, blmWidth, blmHeight);

            // パラメータ初期設定
            BloomNum = DefaultBloomNum;
            BloomCount = DefaultBloomCount;
            SampleCount = DefaultSampleCount;
            HDRWidth = hdrWidth;
            HDRHeight = hdrHeight;
            BloomWidth = blmWidth;
            BloomHeight = blmHeight;
            MinBright = new Vector3(DefaultMinBrightR, DefaultMinBrightG, DefaultMinBrightB);
            OriginalBrightScale = DefaultOriginalBrightScale;
            ToneScale = DefaultToneScale;
            BloomScale = DefaultBloomScale;
        }

        /// <summary>
        /// シェーダのロード.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            // Makes LoadContent run only once. A second call, even with a different
            // ContentManager, reloads nothing.
            if (loaded)
            {
                return;
            }

            spriteBatch = new SpriteBatch(graphicsDevice);

            // 描画サーフェイスの生成で、HDRの有効ビットのDepthタイプを使用する
            rsHDR = new RenderSurface(
                graphicsDevice, HDRWidth, HDRHeight, SurfaceFormat.Color, graphicsDevice.DepthStencilBuffer.Format);

            // ディレクトリ指定
            effectHDR = content.Load<Effect>(PathEffectFile);

            // エフェクトハンドル,テクニック,パラメータを取得する
            effTechFinish = effectHDR.Techniques["Finish"];
            // These technique and parameter names must match the ones declared in the
            // Effects/EffectHDR effect file. Draw and DrawHDR set values through these handles on
            // every call.
            effPrmInputTexture = effectHDR.Parameters["InputTexture"];
            effPrmBloomTexture = effectHDR.Parameters["BloomTexture"];
            effPrmToneScale = effectHDR.Parameters["ToneScale"];
            effPrmBloomScale = effectHDR.Parameters["BloomScale"];

            // 矩形スクリーン
            fillRectPrim = new FillRectPrimitive(game, 1);
            // Spans -1 to 1 on both axes with texture coordinates 0 to 1. This is the single
            // full-screen rectangle that both Draw and DrawHDR render with the Finish technique.
            fillRectPrim.SetVertexData(
                -1.0f, -1.0f, 1.0f, 1.0f,
                0f, 0f, 1f, 1f, Color.White);

            // 初期化済みフラグをセット
            loaded = true;
        }

        /// <summary>
        /// 解放.
        /// </summary>
        public void Dispose()
        {
            // Every member is null-checked because LoadContent may never have run, in which case
            // only bright and bloom exist. The fields set to null are skipped on a second Dispose.
            if (fillRectPrim != null)
            {
                fillRectPrim.Dispose();
            }
            if (effectHDR != null)
            {
                effectHDR.Dispose();
                effectHDR = null;
            }
            if (rsHDR != null)
            {
                rsHDR.Dispose();
                rsHDR = null;
            }
            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }
            if (bloom != null)
            {
                bloom.Dispose();
                bloom = null;
            }
            if (bright != null)
            {
                bright.Dispose();
                bright = null;
            }
        }

        /// <summary>
        /// ブルームから生成される絵.
        /// </summary>
        public void Generate(Texture2D texture)
        {
            // Settings are copied into the Bright helper on each call, the same way DrawBright
            // does. This path reads the caller's texture instead of the HDR surface.
            bright.OriginalBrightScale = OriginalBrightScale;
            bright.MinBright = MinBright;
            bright.Generate(texture);

            // The Bloom helper reads Bright's back-buffer texture here, whereas DrawBloom reads
            // bright.GetTexture().
            bloom.Generate(bright.GetBackBufferTexture(), null);
        }

        /// <summary>
        /// 書き込み. (HDRバッファへの書き込み終了後に呼ぶ)
        /// </summary>
        public void Draw()
        {
            // シェーダに値をセット
            effPrmBloomTexture.SetValue(bloom.GetTexture());
            // Only the bloom texture and a fixed bloom scale of 1 are set here. InputTexture and
            // ToneScale keep whatever values DrawHDR last assigned, or the effect's own defaults
            // if DrawHDR has not yet run.
            effPrmBloomScale.SetValue(1);
            
            // フルスクリーン描画
            fillRectPrim.Draw(effectHDR, effTechFinish, 0);
        }

        /// <summary>
        /// HDR用バッファへの描画.
        /// </summary>
        public void Begin()
        {
            // Must be paired with End. Everything drawn in between lands in rsHDR, which starts
            // cleared to black with depth 1.
            rsHDR.Begin();
            graphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
        }

        /// <summary>
        /// 描画終了.
        /// </summary>
        public void End()
        {
            // The surface is closed first so that its texture can be read. Bright then reads it,
            // Bloom reads Bright's output, and the final composite reads both; reordering these
            // steps would feed a stage stale or incomplete input.
            rsHDR.End();
            
            DrawBright();
            DrawBloom();
            
            // Clears whatever target is current after rsHDR.End before the opaque full-screen
            // composite is drawn onto it.
            graphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
            DrawHDR();
        }

        private void DrawBright()
        {
            // Settings are copied on each call, so changes to MinBright or OriginalBrightScale
            // apply on the next End.
            bright.OriginalBrightScale = OriginalBrightScale;
            bright.MinBright = MinBright;
            bright.BeginScreen();
            bright.DrawScreen(rsHDR.GetTexture());
            bright.EndScreen();
        }

        private void DrawBloom()
        {
            bloom.BeginScreen();
            bloom.DrawScreen(bright.GetTexture(), null);
            bloom.EndScreen();
        }

        //============================================================================
        // 最終的な合成を行う (HDR用)
        //============================================================================
        private void DrawHDR()
        {
            // バッファをセット
            effPrmInputTexture.SetValue(rsHDR.GetTexture());
            // Unlike Draw, this pass sets all four parameters: the scene texture, the blur texture
            // and both scale properties.
            effPrmBloomTexture.SetValue(bloom.GetTexture());

            // 色合わせの値をセット
            effPrmToneScale.SetValue(ToneScale);
            effPrmBloomScale.SetValue(BloomScale);

            // フルスクリーン描画
            fillRectPrim.Draw(effectHDR, effTechFinish, 0);
        }
    }

}
