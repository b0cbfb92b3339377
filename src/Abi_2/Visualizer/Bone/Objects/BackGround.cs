/*
 * Renders a background in two passes. It first copies part of a material texture into a 512×512
 * render surface, then draws a quad with the BackGround effect sampling that surface. The owner
 * sets CameraPositionMatrix, calls Update to derive camera axes from it, calls DrawFirst to fill
 * the surface, and calls Draw to issue the quad. Draw reads the vectors from the last Update and
 * the surface from the last DrawFirst. LoadContent must run before any of these, and Dispose
 * releases the quad, the surface and the effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Abi_2_Library.Graphics;
using Abi_2.Effects;

namespace Abi_2.Visualizer.Bone.Objects
{
    class BackGround : IDisposable
    {
        Game game;
        BoneVisualizerParam visualizerParam;

        Effect effectBackGround = null;
        EffectTechnique effTechBackGround;
        EffectParameter effPrmWorld;
        EffectParameter effPrmTexture;
        EffectParameter effPrmCamLook;
        EffectParameter effPrmCamUp;
        EffectParameter effPrmCamRight;
        EffectParameter effPrmBackGroundScale;

        Matrix cameraPositionMatrix;
        Vector3 camLook, camUp, camRight;

        RenderSurface canvasBackGround = null;
        FillRectPrimitive fillRectPrim = null;

        /// <summary>
        /// Set-only. Update and Draw both read the stored matrix, so set it before Update for the
        /// axes to match the world value.
        /// </summary>
        public Matrix CameraPositionMatrix
        {
            set { cameraPositionMatrix = value; }
        }

        public BackGround(Game game, BoneVisualizerParam visualizerParam)
        {
            this.game = game;
            this.visualizerParam = visualizerParam;
        }

        public void LoadContent(ContentManager content)
        {
            effectBackGround = content.Load<Effect>("Visualizer/Bone/Fx/BackGround");

            // The effect file must define this technique and these parameter names. They are
            // cached here so that Draw does not repeat the lookups.
            effTechBackGround = effectBackGround.Techniques["BackGround"];
            effPrmWorld = effectBackGround.Parameters["World"];
            effPrmTexture = effectBackGround.Parameters["Texture"];
            effPrmCamLook = effectBackGround.Parameters["CamLook"];
            effPrmCamUp = effectBackGround.Parameters["CamUp"];
            effPrmCamRight = effectBackGround.Parameters["CamRight"];
            effPrmBackGroundScale = effectBackGround.Parameters["BackGroundScale"];

            canvasBackGround = new RenderSurface(game.GraphicsDevice, 512, 512, SurfaceFormat.Color,
                                                 DepthFormat.Unknown, 0);

            //	塗りクワッド生成
            fillRectPrim = new FillRectPrimitive(game, 1);

            fillRectPrim.SetVertexData(-1, -1, 1, 1, 0, 0, 1, 1, Color.White);

        }

        public void Dispose()
        {
            if (fillRectPrim != null)
            {
                fillRectPrim.Dispose();
                fillRectPrim = null;
            }

            if (canvasBackGround != null)
            {
                canvasBackGround.Dispose();
                canvasBackGround = null;
            }

            if (effectBackGround != null)
            {
                effectBackGround.Dispose();
                effectBackGround = null;
            }
        }

        public void Update(GameTime gameTime)
        {
            // Transforms the unit axes by the camera matrix, translation included, giving the
            // look, up and right vectors that the shader receives.
            camLook = Vector3.Transform(new Vector3(0, 0, 1), cameraPositionMatrix);
            camUp = Vector3.Transform(new Vector3(0, 1, 0), cameraPositionMatrix);
            camRight = Vector3.Transform(new Vector3(1, 0, 0), cameraPositionMatrix);
        }

        public void DrawFirst(SpriteBatch spriteBatch, Texture2D material)
        {
            canvasBackGround.Begin();
            game.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
            spriteBatch.Begin();
            // Takes the source region at (0, 14), 1276 by 686 pixels, and stretches it to fill the
            // square surface, so the image's aspect ratio is not kept.
            spriteBatch.Draw(material, new Rectangle(0, 0, 512, 512), new Rectangle(0, 14, 1276, 686), Color.White);
            spriteBatch.End();
            canvasBackGround.End();
            game.GraphicsDevice.Clear(Color.Black);
        }

        public void Draw(GameTime gameTime)
        {
            effPrmWorld.SetValue(cameraPositionMatrix);
            effPrmTexture.SetValue(canvasBackGround.GetTexture());
            effPrmCamLook.SetValue(camLook);
            effPrmCamUp.SetValue(camUp);
            effPrmCamRight.SetValue(camRight);
            // Scale comes from the amber bgscl value that BoneVisualizerParam reads.
            effPrmBackGroundScale.SetValue(visualizerParam.AmberParam.BgScale);

            fillRectPrim.Draw(effectBackGround, effTechBackGround, 0);
        }

        public Texture2D GetSourceTexture()
        {
            return canvasBackGround.GetTexture();
        }
    }

}
