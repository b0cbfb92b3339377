/*
 * Loads the effect named Lambert and owns two render surfaces the size of the viewport: one in
 * Color format and one in Single format, which holds one float per pixel. Each Begin and End
 * method calls straight through to one surface, and the two getters return those surfaces'
 * textures.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Hound;
using Abi_2_Library.Graphics;

namespace Abi_2.Effects
{
    // 対象の面のすべての法線の中から、指定した方向とのＮｄｏｔを求める。
    public class Lambert
    {
        private const string PathEffectFile = @"Lambert";

        private Game        game;
        private GraphicsDevice graphicsDevice;
        private Effect      effect;

        private RenderSurface rsColorInfo;
        private RenderSurface rsLambert;

        public Texture2D GetColorInfoTexture() { return rsColorInfo.GetTexture(); }
        public Texture2D GetLambertTexture() { return rsLambert.GetTexture(); }

        public Lambert(Game game)
        {
            this.game = game;
            this.graphicsDevice = game.GraphicsDevice;
        }

        /// <summary>
        /// Must run before any Begin, End or getter call, because those use the surfaces made here.
        /// The sizes are taken from the viewport at this moment, and both surfaces use the format
        /// of the device's depth-stencil buffer.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            Viewport viewport = graphicsDevice.Viewport;

            effect = content.Load<Effect>(PathEffectFile);

            {
                rsColorInfo = new RenderSurface(
                                graphicsDevice,
                                viewport.Width, viewport.Height,
                                SurfaceFormat.Color,
                                graphicsDevice.DepthStencilBuffer.Format);
            }

            {
                rsLambert = new RenderSurface(
                                graphicsDevice,
                                viewport.Width, viewport.Height,
                                SurfaceFormat.Single,
                                graphicsDevice.DepthStencilBuffer.Format);
            }
        }

        /// <summary>
        /// Releases both surfaces and the effect; each field is nulled, so a repeated call does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (rsLambert != null)
            {
                rsLambert.Dispose();
                rsLambert = null;
            }

            if (rsColorInfo != null)
            {
                rsColorInfo.Dispose();
                rsColorInfo = null;
            }

            if (effect != null)
            {
                effect.Dispose();
                effect = null;
            }
        }

        // 面の法線、Ｕ、Ｖを描画する。
        public void BeginColorInfo()
        {
            rsColorInfo.Begin();
        }

        // 描画終了
        public void EndColorInfo()
        {
            rsColorInfo.End();
        }

        // Ｄｏｔ取得開始
        public void BeginLambertInfo()
        {
            rsLambert.Begin();
        }

        // Ｄｏｔ取得終了
        public void EndLambertInfo()
        {
            rsLambert.End();
        }

    }
}
