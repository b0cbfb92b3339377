using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

#if XBOX360
    using Abi_2_Library.Graphics;
#endif
using Microsoft.Xna.Framework.Audio;
using Abi_2.Effects;

namespace Abi_2.Visualizer.Hexa.Objects
{
    /// <summary>
    /// BackGround
    /// </summary>
    public class BackGround : IDisposable
    {
        Game game;
        GraphicsDevice graphicsDevice;
        HexaVisualizerParam visualizerParam;

        Effect effect;
        FillRectPrimitive fillRectPrim;

        public BackGround(Game game, HexaVisualizerParam visualizerParam)
        {
            this.game = game;
            this.graphicsDevice = game.GraphicsDevice;
            this.visualizerParam = visualizerParam;
        }

        /// <summary>
        /// コンテント読み込み
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            effect = content.Load<Effect>("Visualizer/Hexa/Fx/BackGround");
            fillRectPrim = new FillRectPrimitive(game, 1);

            fillRectPrim.SetVertexData(
                -1, -1, 1, 1,
                0, 0, 1, 1,
                visualizerParam.DefaultParam.BgColor0);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            if ( fillRectPrim != null)
            {
                fillRectPrim.Dispose();
                fillRectPrim = null;
            }
            if (effect != null) { effect.Dispose(); effect = null; }
        }

        /// <summary>
        /// 描画
        /// </summary>
        public void Draw(GameTime gameTime, Texture2D fogNear, Texture2D fogFar)
        {
            effect.Parameters["TexFogNear"].SetValue(fogNear);
            effect.Parameters["TexFogFar"].SetValue(fogFar);
            effect.Parameters["Depth"].SetValue(visualizerParam.BackGroundParam.Depth);
            effect.Parameters["FogScale"].SetValue(visualizerParam.DefaultParam.FogScale);
            effect.Parameters["BgColor"].SetValue(visualizerParam.DefaultParam.BgColor0.ToVector3());

            fillRectPrim.Draw(effect, effect.Techniques["BackGround"], 0);
        }

    }
}
