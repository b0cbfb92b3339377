/*
 * Extracts the bright parts of an image into a half-precision render target by drawing the Bright
 * effect over a rectangle. With scene set, BeginScene redirects drawing into this object's own
 * color and depth targets, and EndScene restores the earlier target and then filters that scene
 * into rtBright. Without scene, BeginScreen, DrawScreen and EndScreen filter a texture the caller
 * passes in. Each begin/end pair must be called in order and not nested, because one rtOld/dbOld
 * slot holds the saved target and a second save overwrites it. Generate separately draws the
 * scaled source into backBuffer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Graphics;

namespace Abi_2.Effects
{
/// <summary>
/// 明るい色を抜き出す処理
/// </summary>
public class Bright : IDisposable
{
    private const string PathEffectFile = "Effects/Bright"; // エフェクトファイルへのパス
    
    private Game game;                  // ゲーム
    private ContentManager content;     // コンテントマネージャ

    private Effect effectBright;                    // 明るい色を抜き出すエフェクト
    private EffectTechnique effTechBright;          // エフェクトテクニック
    private EffectParameter effPrmOriginalBrightScale;
    private EffectParameter effPrmMinBright;
    private EffectParameter effPrmInputTexture;
    
    private RenderTarget2D rtScene;         // 描画先
    private DepthStencilBuffer dbScene;     // デプスバッファ
    private RenderTarget2D rtBright;        // 一次サンプリング済み描画先
    private RenderTarget2D rtOld;           // 変更前の描画先
    private DepthStencilBuffer dbOld;       // 変更前デプスステンシルバッファ
    private RenderSurface backBuffer;       // フレームバッファ
    
    /// <summary>
    /// Set only through OriginalBrightScale and starts at 0. It is written to the shader on every
    /// Generate and every bright pass.
    /// </summary>
    private float originalBrightScale;      // 明るさをスケーリングする強さ
    /// <summary>
    /// Fixed at construction. It chooses which method pair does work; the other pair returns at
    /// once.
    /// </summary>
    private bool scene;     // シーンを描画するかどうか
    
    private FillRectPrimitive fillRectPrim; // 矩形描画
    

    /// <summary>
    /// 明るさのスケーリング値
    /// </summary>
    public float OriginalBrightScale
    {
        set
        {
            originalBrightScale = value;
        }
    }

    /// <summary>
    /// 抜き出す明るさの閾値
    /// </summary>
    public Vector3 MinBright { get; set; }

    /// <summary>
    /// 横幅
    /// </summary>
    public int Width { get; private set; }
    /// <summary>
    /// 縦幅
    /// </summary>
    public int Height { get; private set; }


    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="game">ゲーム</param>
    /// <param name="scene">シーンを描画するかどうか</param>
    /// <param name="width">横幅</param>
    /// <param name="height">縦幅</param>
    public Bright(Game game,
        bool scene, int width, int height)
    {
        this.game = game;
        this.scene = scene;
        Width = width;
        Height = height;

        OriginalBrightScale = 0f;
        MinBright = Vector3.Zero;

        // エフェクトの準備
        content = new ContentManager(game.Services, game.Content.RootDirectory);
        effectBright = content.Load<Effect>(PathEffectFile);
        effTechBright = effectBright.Techniques["Bright"];
        effPrmOriginalBrightScale = effectBright.Parameters["OriginalBrightScale"];
        effPrmMinBright = effectBright.Parameters["MinBright"];
        effPrmInputTexture = effectBright.Parameters["InputTexture"];
        
        // サーフェイスの準備
        backBuffer = new RenderSurface(game.GraphicsDevice, Width, Height);
        // The scene target and its depth buffer exist only in scene mode, and the null checks in
        // Dispose cover screen mode. The depth format copies the device's current depth buffer.
        if (scene)
        {
            rtScene = new RenderTarget2D(game.GraphicsDevice,
                Width, Height, 1, SurfaceFormat.Color);
            dbScene = new DepthStencilBuffer(
                game.GraphicsDevice, Width, Height,
                game.GraphicsDevice.DepthStencilBuffer.Format);
        }
        // rtBright has no depth buffer of its own, so DrawBrightSampling unbinds depth while
        // drawing into it.
        rtBright = new RenderTarget2D(game.GraphicsDevice,
            Width, Height, 1, SurfaceFormat.HalfVector4);

        // 矩形描画
        fillRectPrim = new FillRectPrimitive(game, 1);
        fillRectPrim.SetVertexData(-1.0f, -1.0f, 1.0f, 1.0f,
            0.0f, 0.0f, 1.0f, 1.0f, Color.White);
    }
    /// <summary>
    /// リソースの解放処理
    /// </summary>
    public void Dispose()
    {

        if (fillRectPrim != null)
        {
            fillRectPrim.Dispose();
            fillRectPrim = null;
        }

        if (rtBright != null)
        {
            rtBright.Dispose();
            rtBright = null;
        }

        if (dbScene != null)
        {
            dbScene.Dispose();
            dbScene = null;
        }
        if (rtScene != null)
        {
            rtScene.Dispose();
            rtScene = null;
        }

        if (backBuffer != null)
        {
            backBuffer.Dispose();
            backBuffer = null;
        }

        if (effectBright != null)
        {
            effectBright.Dispose();
            effectBright = null;
        }
        
        if (content != null)
        {
            content.Unload();
            content.Dispose();
            content = null;
        }
    }

    /// <summary>
    /// シーンの描画開始
    /// </summary>
    public void BeginScene()
    {
        if (!scene)
        {
            return;
        }

        SuspendRenderTarget();
        // Clears to black with depth 1 so the scene starts with every pixel at the far plane.
        game.GraphicsDevice.SetRenderTarget(0, rtScene);
        game.GraphicsDevice.DepthStencilBuffer = dbScene;
        game.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target,
            Color.Black, 1.0f, 0);
    }

    /// <summary>
    /// シーンの描画終了
    /// </summary>
    public void EndScene()
    {
        if (!scene)
        {
            return;
        }

        // Restores the target saved by BeginScene so rtScene is no longer bound when its texture
        // is read. It then saves that target again, so the last ResumeRenderTarget returns to it
        // after rtBright is drawn.
        ResumeRenderTarget();
        SuspendRenderTarget();
        DrawBrightSampling(rtScene.GetTexture());
        ResumeRenderTarget();
    }

    /// <summary>
    /// スクリーン(画面全体)の描画開始
    /// </summary>
    public void BeginScreen()
    {
        if (scene)
        {
            return;
        }

        SuspendRenderTarget();
    }
    /// <summary>
    /// スクリーン(画面全体)の描画
    /// </summary>
    public void DrawScreen(Texture2D texture)
    {
        if (scene)
        {
            return;
        }

        DrawBrightSampling(texture);
    }
    /// <summary>
    /// スクリーン(画面全体)の描画終了
    /// </summary>
    public void EndScreen()
    {
        if (scene)
        {
            return;
        }

        ResumeRenderTarget();
    }

    /// <summary>
    /// 生成
    /// </summary>
    public void Generate(Texture2D texture)
    {
        // backBufferのみに、スケーリングした元の画像を描画する
        backBuffer.Begin(true);
        // Only the color target is cleared, so the depth value 0 has no effect.
        game.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);
        effPrmOriginalBrightScale.SetValue(originalBrightScale);
        effPrmMinBright.SetValue(MinBright);
        effPrmInputTexture.SetValue(texture);
        fillRectPrim.Draw(effectBright, effTechBright, 0);
        backBuffer.End(true);
    }

    /// <summary>
    /// 明るい領域を抜き出す
    /// </summary>
    private void DrawBrightSampling(Texture2D texture)
    {
        game.GraphicsDevice.SetRenderTarget(0, rtBright);
        // Unbinding depth keeps the scene's depth buffer out of the bright pass.
        game.GraphicsDevice.DepthStencilBuffer = null;
        game.GraphicsDevice.Clear(ClearOptions.Target,
            Color.Black, 1.0f, 0);
        effPrmOriginalBrightScale.SetValue(originalBrightScale);
        effPrmMinBright.SetValue(MinBright);
        effPrmInputTexture.SetValue(texture);
        fillRectPrim.Draw(effectBright, effTechBright, 0);
    }

    /// <summary>
    /// 現在のレンダリング先とデプスステンシルを退避させる
    /// </summary>
    private void SuspendRenderTarget()
    {
        // A null result is stored as is and handed back to SetRenderTarget on resume.
        rtOld = (RenderTarget2D)game.GraphicsDevice.GetRenderTarget(0);
        dbOld = game.GraphicsDevice.DepthStencilBuffer;
    }

    /// <summary>
    /// 退避させておいたレンダリング先とデプスステンシルバッファを
    /// 現在のレンダリング先に設定する
    /// </summary>
    private void ResumeRenderTarget()
    {
        game.GraphicsDevice.SetRenderTarget(0, rtOld);
        game.GraphicsDevice.DepthStencilBuffer = dbOld;
    }
    
    /// <summary>
    /// 明るい領域を抜き出したテクスチャを取得
    /// </summary>
    public Texture2D GetTexture()
    {
        // Holds what the last EndScene or DrawScreen drew. Read it after EndScene or EndScreen has
        // bound the earlier target again.
        return rtBright.GetTexture();
    }
    /// <summary>
    /// 明るさが調整された、元の画像のテクスチャを取得
    /// </summary>
    public Texture2D GetBackBufferTexture()
    {
        return backBuffer.GetTexture();
    }
}
}
