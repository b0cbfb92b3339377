/*
 * Draws a texture onto a quad using the "ScaleUp" technique of the Effects/ScaleUp shader. The
 * shader receives the texture's width and height, a sample scale and a filter flag. The
 * constructor loads the shader through its own ContentManager and caches the technique and every
 * parameter handle, so Draw only assigns values and issues one quad draw. Texture must be set
 * before Draw is called, and Dispose releases the quad, the effect and the content manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Effects
{
    public class ScaleUp : IDisposable
    {
        /// <summary>Content管理クラス</summary>
        private ContentManager content;

        /// <summary>エフェクトファイル</summary>
        private Effect effect;

        /// <summary>エフェクトテクニック（ScaleUp）</summary>
        private EffectTechnique effTechScaleUp;

        /// <summary>エフェクトパラメータ（幅）</summary>
        private EffectParameter effPrmWidth;

        /// <summary>エフェクトパラメータ（高さ）</summary>
        private EffectParameter effPrmHeight;

        /// <summary>エフェクトパラメータ（サンプルスケール）</summary>
        private EffectParameter effPrmSampleScale;

        /// <summary>エフェクトパラメータ（フィルター有無）</summary>
        private EffectParameter effPrmEnableFilter;

        /// <summary>エフェクトパラメータ（テクスチャ）</summary>
        private EffectParameter effPrmTexture;

        /// <summary>矩形プリミティブ</summary>
        private FillRectPrimitive fillPrim;

        /// <summary>サンプルスケール</summary>
        public float SampleScale { get; set; }

        /// <summary>フィルター有無</summary>
        public bool EnableFilter { get; set; }

        /// <summary>テクスチャ</summary>
        public Texture2D Texture { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ScaleUp(Game game)
        {
            // Contentマネージャ生成と初期化。
            content = new ContentManager(game.Services, game.Content.RootDirectory);
            // SampleScale defaults to 1.0 until the caller changes it.
            SampleScale = 1.0f;

            // コンテンツをロードする。
            effect = content.Load<Effect>("Effects/ScaleUp");

            // エフェクトテクニックとパラメータを取得する。
            effTechScaleUp = effect.Techniques["ScaleUp"];
            // Parameter handles are looked up once by name. Draw relies on these names existing in
            // the shader.
            effPrmWidth = effect.Parameters["Width"];
            effPrmHeight = effect.Parameters["Height"];
            effPrmSampleScale = effect.Parameters["SampleScale"];
            effPrmEnableFilter = effect.Parameters["EnableFilter"];
            effPrmTexture = effect.Parameters["Texture"];

            // 矩形プリミティブを生成する。
            fillPrim = new FillRectPrimitive(game, 1);
            // The first four values span -1 to 1 on both axes and the next four span 0 to 1, with
            // the vertex colour white.
            fillPrim.SetVertexData(-1.0f, -1.0f, 1.0f, 1.0f, 0.0f, 0.0f, 1.0f, 1.0f, Color.White);
        }

        /// <summary>
        /// 解放する。
        /// </summary>
        public void Dispose()
        {
            // Each member is nulled after disposal, so calling Dispose twice does not dispose
            // anything twice.
            if (fillPrim != null)
            {
                fillPrim.Dispose();
                fillPrim = null;
            }

            if (effect != null)
            {
                effect.Dispose();
                effect = null;
            }

            if (content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }
        }

        /// <summary>
        /// 描画する。
        /// </summary>
        public void Draw()
        {
            // パラメータを供給する。
            effPrmWidth.SetValue(Texture.Width);
            // Width and height are re-read from Texture on every Draw, so assigning a different
            // texture updates them automatically.
            effPrmHeight.SetValue(Texture.Height);
            effPrmSampleScale.SetValue(SampleScale);
            effPrmEnableFilter.SetValue(EnableFilter);
            effPrmTexture.SetValue(Texture);

            // 描画する。
            fillPrim.Draw(effect, effTechScaleUp, 0);
        }
    }
}
