/*
 * Owns a single-channel float render surface used as a shadow map, sized to the viewport unless
 * Width and Height are changed before LoadContent. Drawing goes between Begin and End, and
 * GetTexture returns the result. ScaleBias maps clip-space coordinates into that texture's
 * coordinates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Hound.Graphics;
using Abi_2_Library.Graphics;

namespace Abi_2.Visualizer.Gear.Objects
{
    public class ShadowMap
    {
        //-----------------
        // 変数
        //-----------------
        Game game;
        RenderSurface rsShadowMap;

        public int Width { private get; set; }
        public int Height { private get; set; }
        public Matrix Wvp { private get; set; }
        public Matrix ScaleBias { get; private set; }



        //-----------------
        // メソッド
        //-----------------
        public Texture2D GetTexture()
        {
            return rsShadowMap.GetTexture();
        }



        //-----------------
        // コンストラクタ
        //-----------------
        public ShadowMap(Game game)
        {
            Viewport vp = game.GraphicsDevice.Viewport;
            this.game = game;

            Width = vp.Width;
            Height = vp.Height;
        }



        public void LoadContent(ContentManager content)
        {
            // Width and Height are read only here, so changing them after LoadContent has no
            // effect on the surface. The Single format holds one 32-bit float per texel.
            rsShadowMap = new RenderSurface(game.GraphicsDevice, Width, Height, SurfaceFormat.Single, DepthFormat.Depth24Stencil8Single);

            // ScaleBias maps x from -1..1 to 0..1 and flips y, adding half a texel so lookups land
            // on texel centres. With Width 1280, x = -1 maps to 0.5/1280 ≈ 0.00039; z is zeroed
            // and w passes through.
            float xOfs = 0.5f + (0.5f / Width);
            float yOfs = 0.5f + (0.5f / Height);
            ScaleBias = new Matrix(0.5f,  0.0f,  0.0f, 0.0f,
                                   0.0f, -0.5f,  0.0f, 0.0f,
                                   0.0f,  0.0f,  0.0f, 0.0f,
                                   xOfs,  yOfs,  0.0f, 1.0f);

        }



        public void Dispose()
        {
            rsShadowMap.Dispose();
        }



        public void Begin()
        {
            rsShadowMap.Begin();
        }

        public void End()
        {
            rsShadowMap.End();
        }



    }
}
