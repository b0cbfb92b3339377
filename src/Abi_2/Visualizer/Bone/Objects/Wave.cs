/*
 * Runs a GPU ripple simulation on two 256×256 height surfaces used in turn, and turns the latest
 * heights into a normal map that is read through GetNormalTexture. The constructor builds a
 * reusable rectangle, and InitializeObject must run next to load the effect, bind its parameters
 * and create the surfaces. Update only counts frames, and Draw advances the simulation at most
 * once per counted frame. Every ten frames Draw turns four bands of audio data into ripple radii
 * and velocities, keeps them for five frames, then zeroes them for five. Each step writes a new
 * height surface from the previous one, then renders normals from the new one.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abi_2.Effects;
using Abi_2_Library.Graphics;
using Abi_2_Library.Media;

namespace Abi_2.Visualizer.Bone.Objects
{
    public class Wave : IDisposable
    {
        /// <summary>
        /// Number of ripple sources: the effect gets arrays of this length for position, radius and
        /// velocity, and the audio data is split into this many bands.
        /// </summary>
        const int waveNum = 4;
        const int MapSize = 256;

        // 各種キャンバステクスチャ
        RenderSurface[] canvasHeightMaps;
        /// <summary>
        /// Holds the normals rebuilt on each step from the newest height surface, and is the
        /// texture handed out by GetNormalTexture.
        /// </summary>
        RenderSurface canvasNormalMap;
        // エフェクトパラメータ
        float[] waveRad = new float[waveNum];
        float[] waveVelocity = new float[waveNum];
        /// <summary>
        /// Ripple centres, set once in InitializeObject and not changed afterwards; each coordinate
        /// lies between 0 and 1.
        /// </summary>
        Vector4[] wavePos = new Vector4[waveNum];
        // 描画フレームカウンタ
        int frameCnt;
        // 最後に描画したフレーム
        int drawByFrame = -1;
        // 高さマップのダブルバッファ用カウンタ
        int toggle = 1;

        // エフェクトパラメータ
        float[] frecuencyOld = new float[waveNum];
        float[] sampleOld = new float[waveNum];
        /// <summary>
        /// Makes the first Draw clear all three surfaces to black before any step reads one of them
        /// as previous state.
        /// </summary>
        private bool isFirst = true;

        // 描画
        Game game;
        GraphicsDevice graphicsDevice;
        Effect waveEffect;
        EffectTechnique effTechHight, effTechNormal;
        EffectParameter effPrmAddWavePos, effPrmAddWaveRad, effPrmAddWaveVelocity, effPrmWaveAttenuation, effPrmSpring, effPrmHeightTex;
        FillRectPrimitive fillRectPrim;

        /// <summary>
        /// Valid only between InitializeObject, which creates the surface, and Dispose, which
        /// releases it.
        /// </summary>
        public Texture2D GetNormalTexture()
        {
            return canvasNormalMap.GetTexture();
        }

        public Wave(Game game)
        {
            this.game = game;

            graphicsDevice = game.GraphicsDevice;

            ResetObject();

            fillRectPrim = new FillRectPrimitive(game, 1);

            // The rectangle from (-1,-1) to (1,1) with a 0 to 1 range is set once here and reused
            // for both the height pass and the normal pass.
            fillRectPrim.SetVertexData(-1, -1, 1, 1, 0, 0, 1, 1, Color.White);
        }

        /// <summary>
        /// エフェクトやテクスチャを初期化
        /// </summary>
        public void InitializeObject(ContentManager content)
        {
            // エフェクトの作成
            waveEffect = content.Load<Effect>("Visualizer/Bone/Fx/Wave");

            // エフェクトテクニック
            effTechHight = waveEffect.Techniques["Height"];
            effTechNormal = waveEffect.Techniques["Normal"];
            // エフェクトパラメータ
            effPrmAddWavePos = waveEffect.Parameters["AddWavePos"];
            effPrmAddWaveRad = waveEffect.Parameters["AddWaveRad"];
            effPrmAddWaveVelocity = waveEffect.Parameters["AddWaveVelocity"];
            effPrmWaveAttenuation = waveEffect.Parameters["WaveAttenuation"];
            effPrmSpring = waveEffect.Parameters["Spring"];
            effPrmHeightTex = waveEffect.Parameters["HeightTex"];

            // キャンバステクスチャ
            canvasHeightMaps = new RenderSurface[2];

            for (int i = 0; i < canvasHeightMaps.Length; i++)
            {
                // Two height surfaces with two half-precision channels each, so one can be read as
                // the previous state while the other is written.
                canvasHeightMaps[i] = new RenderSurface(graphicsDevice, MapSize, MapSize, SurfaceFormat.HalfVector2);
            }
            canvasNormalMap = new RenderSurface(graphicsDevice, MapSize, MapSize, SurfaceFormat.HalfVector2);
            // 変数初期化
            for (int i = 0; i < waveNum; i++)
            {
                // With zero radius and velocity, no ripple is added until the first audio step,
                // which runs when the frame count reaches 1.
                waveRad[i] = 0;
                waveVelocity[i] = 0;
                frecuencyOld[i] = 0;
                sampleOld[i] = 0;
            }
            // 波紋の発生場所初期値
            wavePos[0] = new Vector4(0.2f, 0.2f, 0, 0);
            wavePos[1] = new Vector4(0.5f, 0.5f, 0, 0);
            wavePos[2] = new Vector4(0.4f, 0.6f, 0, 0);
            wavePos[3] = new Vector4(0.8f, 0.8f, 0, 0);
        }

        protected void ResetObject()
        {
        }

        /// <summary>
        /// Each field is set to null after release, so a second call skips what is already gone.
        /// </summary>
        public void Dispose()
        {
            // キャンバステクスチャの解放
            if (canvasNormalMap != null) { canvasNormalMap.Dispose(); canvasNormalMap = null; }
            for (int i = 0; i < canvasHeightMaps.Length; i++)
            {
                if (canvasHeightMaps[i] != null) { canvasHeightMaps[i].Dispose(); canvasHeightMaps[i] = null; }
            }
            // アセットの解放
            if (waveEffect != null) { waveEffect.Dispose(); waveEffect = null; }
            // 他
            if (fillRectPrim != null) { fillRectPrim.Dispose(); fillRectPrim = null; }
        }

        public void Update(GameTime gameTime, VisualizationData visualizationData)
        {
            // Draw compares against this count, so each Update call allows one simulation step;
            // without Update, further Draw calls after the first step do no work.
            frameCnt++;
        }

        /// <summary>
        /// 波紋シミュレーションと法線マップを描画
        /// </summary>
        public void Draw(GameTime gameTime, VisualizationData visualizationData)
        {
            if (isFirst)
            {
                isFirst = false;
                // キャンバステクスチャを黒くリセットしておく
                for (int i = 0; i < 2; i++)
                {
                    // 高さマップのアルファは高さとして使う
                    canvasHeightMaps[i].Begin();
                    // Only the colour target is cleared, because ClearOptions.Target excludes
                    // depth and stencil.
                    graphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
                    canvasHeightMaps[i].End();
                }
                // 法線マップ
                canvasNormalMap.Begin();
                graphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
                canvasNormalMap.End();
            }

            // 波紋シミュレーション更新・法線マップ更新
            // 同じフレームで複数回描かない為のモノ
            if (drawByFrame != frameCnt)
            {
                // Records the step so that later Draw calls with the same frame count skip the
                // simulation.
                drawByFrame = frameCnt;
                // toggle alternates between 0 and 1: starting from 1, the first step writes
                // surface 0 and reads surface 1, and the next step writes 1 and reads 0.
                toggle ^= 1;

                // 波紋好きなタイミングで生成
                if (drawByFrame % 10 == 1)
                {
                    for (int i = 0; i < waveNum; i++)
                    {
                        // 波紋エフェクトパラメータ作成
                        // データ分割
                        int start = (visualizationData.Frequencies.Count * i) / waveNum;
                        int range = (visualizationData.Frequencies.Count) / waveNum;
                        // サンプルの手続き
                        float frecuency = 0; float sample = 0;
                        for (int x = start; x < start + range; x++)
                        {
                            frecuency += visualizationData.Frequencies[x];
                            sample += visualizationData.Samples[x];
                        }
                        float frecuencyAve = frecuency / range;
                        float sampleAve = sample / range;
                        // 求まった積分値から波紋の大きさを手続きする
                        waveRad[i] = frecuencyAve * 0.1f;
                        // Example: a band averaging 0.5 in frequency and -0.2 in samples gives
                        // radius 0.05 and velocity 2; the absolute value keeps velocity
                        // non-negative.
                        waveVelocity[i] = (float)(Math.Abs(sampleAve) * 10.0f);

                        // 古い値を記録
                        frecuencyOld[i] = frecuencyAve;
                        sampleOld[i] = sampleAve;
                    }
                }
                // 波紋の量の操作
                else if (drawByFrame % 10 == 6)
                {
                    // Five frames after each injection (frames 6, 16, 26 …) radius and velocity
                    // drop to zero, so ripples are added on frames 1 to 5 of every ten and only
                    // spread and fade in the rest.
                    for (int i = 0; i < waveNum; i++)
                    {
                        // 以後波紋は及ぼさない
                        waveRad[i] = 0;
                        waveVelocity[i] = 0;

                        // 古い値を記録
                        frecuencyOld[i] = 0;
                        sampleOld[i] = 0;
                    }
                }

                // 高さマップ用エフェクトパラメータの設定
                effPrmAddWavePos.SetValue(wavePos);
                effPrmAddWaveRad.SetValue(waveRad);
                effPrmAddWaveVelocity.SetValue(waveVelocity);
                // 波紋減衰量
                effPrmWaveAttenuation.SetValue(0.995f);
                // 波紋更新作業場に設定
                canvasHeightMaps[toggle % 2].Begin();
                // Clears the surface being written, which is never the one bound as HeightTex
                // below, so the previous state stays intact for sampling.
                graphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
                // 波紋幕テクスチャパラメータの設定 (過去情報をフィードバック)
                effPrmHeightTex.SetValue(canvasHeightMaps[1 - toggle % 2].GetTexture());
                // 波紋バネ定数
                effPrmSpring.SetValue(0.5f);

                // 以上のレンダリングステートでシェーダ更新
                waveEffect.CommitChanges();
                // 波紋幕を描画(高さ作成エフェクト)
                fillRectPrim.Draw(waveEffect, effTechHight, 0);
                // 以上で複数波紋シミュレーション完成
                canvasHeightMaps[toggle % 2].End();

                // 法線マップの設定
                canvasNormalMap.Begin();
                // The normal pass runs after the height surface has ended and samples the surface
                // just written, so the normal map always shows the newest heights.
                graphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
                // 波紋幕テクスチャパラメータの設定
                effPrmHeightTex.SetValue(canvasHeightMaps[toggle % 2].GetTexture());
                // 法線マップを描画(法線作成エフェクト)
                fillRectPrim.Draw(waveEffect, effTechNormal, 0);
                canvasNormalMap.End();
            }
        }
    }
}
