/*
 * A music visualizer that renders hexagon groups, structural shapes and strings inside a scrolling
 * volume fog, built on the base Visualizer's per-frame update and draw. LoadContent builds the
 * parameter object, three object managers, the background, the fog effect and two off-screen
 * surfaces, and Dispose releases them in roughly reverse order. Update paces spawning with three
 * millisecond accumulators, one per object kind, each advancing only while that kind is enabled in
 * the parameters. Draw runs two fog passes, renders the scene into a 960×540 surface whose
 * background and managers sample the fog textures, and then scales that surface onto the current
 * target.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Abi_2.Stage;
using Abi_2_Library.Media;
using Abi_2.Visualizer.Hexa.Objects;
using Abi_2.Utility;
using Abi_2.Effects;
using Abi_2_Library.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Abi_2.Visualizer.Hexa
{
    public class HexaVisualizer : Abi_2.Stage.Visualizer
    {
        #region Fields
        /// <summary>
        /// Fixed size of both off-screen surfaces; the scene is rendered at this resolution and
        /// then drawn through ScaleUp, whatever the viewport size.
        /// </summary>
        const int SceneBackBufferWidth = 960;
        const int SceneBackBufferHeight = 540;
        /// <summary>
        /// Dimensions passed to the volume fog effect's LoadContent.
        /// </summary>
        const int FogWidth = 512;
        const int FogHeight = 512;
        ContentManager content;
        VisualizationData visualizationdata;
        SpriteBatch spriteBatch;


        HexagonsManager hexagonsManager;
        /// <summary>
        /// Pool of 32 reusable hexagon groups; Update reuses the first entry whose Enable is false,
        /// so an entry is handed out again only once it reports that it is no longer enabled.
        /// </summary>
        Hexagons[] hexagonsTbl;
        HexaManager HexaManager;
        StringManager stringManager;



        /// <summary>
        /// Millisecond accumulators for spawning hexagons (every 750 ms), structurals (3000 ms) and
        /// strings (5000 ms); each keeps its remainder after firing.
        /// </summary>
        float updateTime;
        float addStructuralTime;
        float addStringTime;
        Random rand;

        EffectVolumeFog effVolumeFog;
        Model modelVFogBox;

        VisualizerDebugConsole debugConsole;
        HexaVisualizerParam visualizerParam;

        Matrix view;
        Matrix projection;


        BackGround backGround;

        /// <summary>
        /// Two fBm noise generators with 512 maps and two scrolling UV offsets. noiseUV[0] feeds
        /// effVolumeFog.Update and noiseUV[1] offsets the first fog pass, while only the texture
        /// from noises[1] is drawn.
        /// </summary>
        Noise[] noises;
        Vector2[] noiseUV;

        RenderSurface sceneBackBuffer;
        RenderSurface frameBackBuffer;

        ScaleUp scaleUp;
        /// <summary>
        /// Both properties fall back to defaults (White and 0) until LoadContent has created
        /// visualizerParam.
        /// </summary>
        public override Color WireColor { get { if (visualizerParam != null) { return visualizerParam.WireColor; }else{ return Color.White; } } }
        public override float MgfLevel { get { if (visualizerParam != null) { return visualizerParam.MGFLevel; } else { return 0;} } }
        #endregion

        public HexaVisualizer(Game game)
            : base(game)
        {
            rand = new Random();


            effVolumeFog = new EffectVolumeFog(Game);

            noises = new Noise[2];
            for (int i = 0; i < noises.Length; i++)
            {
                noises[i] = new Noise(Game, rand);
                noises[i].MapSize = 512;
                noises[i].Algorithm = Noise.ALGORITHM.fBm;
            }

            noiseUV = new Vector2[2];
        }

        public override void Initialize()
        {
            effVolumeFog.FogScale = 0.1f;
            base.Initialize();
        }


        protected override void LoadContent()
        {
            // A private ContentManager lets Dispose unload only this visualizer's assets without
            // touching Game.Content.
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);

            

            Abi_2_Library.Visualizer.VisualizerParam vp = content.Load<Abi_2_Library.Visualizer.VisualizerParam>("Visualizer/Hexa/Param/VisualizerParam");
            // The loaded generic parameters are wrapped in one HexaVisualizerParam, which the
            // managers, the background and the debug console all share.
            visualizerParam = new HexaVisualizerParam(vp);

            spriteBatch = new SpriteBatch(Game.GraphicsDevice);


            hexagonsManager = new HexagonsManager(Game, visualizerParam);
            hexagonsTbl = new AtrandomHexagons[32];
            for (int i = 0; i < hexagonsTbl.Length; i++)
            {
                // rand.Next(20, 21) always returns 20 because the upper bound is exclusive, so
                // every entry is built with 20 for both constructor values.
                hexagonsTbl[i] = new AtrandomHexagons(rand.Next(20, 21), rand.Next(20, 21), rand);
            }

            HexaManager = new HexaManager(Game, visualizerParam);


            stringManager = new StringManager(Game, visualizerParam);

            backGround = new BackGround(Game, visualizerParam);
            backGround.LoadContent(content);
            // Each manager is initialized before its LoadContent call.
            hexagonsManager.Initialize();
            HexaManager.Initialize();
            stringManager.Initialize();



            hexagonsManager.LoadContent(content);
            HexaManager.LoadContent(content);
            stringManager.LoadContent(content);

            effVolumeFog.LoadContent(content, FogWidth, FogHeight);
            modelVFogBox = content.Load<Model>("Visualizer/Hexa/Model/VFogBox");

            debugConsole = new VisualizerDebugConsole(Game,visualizerParam);

            for (int i = 0; i < noises.Length; i++)
                noises[i].LoadContent(content);



            


            // ちらつく可能性があるので、アルファが使えるフォーマットにしておく。
            sceneBackBuffer = new RenderSurface(GraphicsDevice, SceneBackBufferWidth, SceneBackBufferHeight,
               SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

            frameBackBuffer = new RenderSurface(GraphicsDevice, SceneBackBufferWidth, SceneBackBufferHeight,
               SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

            scaleUp = new ScaleUp(Game);
        }

        /// <summary>
        /// Called at the start of each Update, so a fog colour change in visualizerParam reaches
        /// the effect on the next frame.
        /// </summary>
        public void ReflectVisualizerParam()
        {
            effVolumeFog.FogColor = visualizerParam.FogColor;
        }

        /// <summary>
        /// Each field is nulled after disposal, so a second Dispose skips it; the content manager
        /// unloads its assets before it is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (scaleUp != null) { scaleUp.Dispose(); scaleUp = null; }
            if (frameBackBuffer != null) { frameBackBuffer.Dispose(); frameBackBuffer = null; }
            if (sceneBackBuffer != null) { sceneBackBuffer.Dispose(); sceneBackBuffer = null; ; }
            for (int i = 0; i < noises.Length; i++)
            {
                if (noises[i] != null)
                {
                    noises[i].Dispose();
                    noises[i] = null;
                }
            }

            if (debugConsole != null) { debugConsole.Dispose(); debugConsole = null; } 

            if (effVolumeFog != null) { effVolumeFog.Dispose(); effVolumeFog = null; } 
            if (stringManager != null) { stringManager.Dispose(); stringManager = null; }
            if (HexaManager != null) { HexaManager.Dispose(); HexaManager = null; }
            if (hexagonsManager != null) { hexagonsManager.Dispose(); hexagonsManager = null; }
            if (backGround != null) { backGround.Dispose(); backGround = null; }
            if (spriteBatch != null) { spriteBatch.Dispose(); spriteBatch = null; }

            if (content != null){ content.Unload(); content.Dispose(); content = null; }

            base.Dispose(disposing);
        }



        #region Update and Draw


        /// <summary>
        /// This is called when the game should update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime, VisualizationData visualizationdata)
        {
            // Update VisualizerPalameters
            if (Guide.IsVisible)
            {
                // While the Guide overlay is visible, the whole update is skipped, including UV
                // scrolling and the spawn timers; Draw still runs with the last state.
                return; 
            }
            ReflectVisualizerParam();


            this.visualizationdata = visualizationdata;

            // Per millisecond, noiseUV[0] moves by (−0.00002, −0.00001) and noiseUV[1] by
            // (−0.00001, +0.00001). At 20 ms a frame, noiseUV[0].X drops by 0.0004, so it crosses
            // a full unit every 50,000 ms.
            noiseUV[0].X -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.000020f;
            noiseUV[0].Y -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.000010f;

            noiseUV[1].X -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.000010f;
            noiseUV[1].Y += (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.000010f;

            effVolumeFog.Update(noiseUV[0], noiseUV[0] + new Vector2(1, 1));

            // Wraps each component back into 0..1 by a single unit, which is enough because one
            // frame's step is far below 1.
            for (int i = 0; i < noiseUV.Length; i++)
            {
                if (noiseUV[i].X < 0) { noiseUV[i].X += 1f; }
                if (noiseUV[i].X > 1) { noiseUV[i].X -= 1; }
                if (noiseUV[i].Y < 0) { noiseUV[i].Y += 1f; }
                if (noiseUV[i].Y > 1) { noiseUV[i].Y -= 1; }
            }


            // Camera and projection are rebuilt every frame: the eye is at z = 100 looking at the
            // origin, with a 30-degree vertical field of view, the viewport's aspect ratio and a
            // depth range of 0.1 to 10000.
            view = Matrix.CreateLookAt(new Vector3(0, 0, 100f), new Vector3(0, 0, 0), Vector3.Up);
            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(30f),
                (float)Game.GraphicsDevice.Viewport.Width /
                (float)Game.GraphicsDevice.Viewport.Height, 0.1f, 10000f);

            if (visualizerParam.DispHexagons)
            {
                updateTime += (float) gameTime.ElapsedGameTime.TotalMilliseconds;
                // Subtracting 750 instead of zeroing keeps the overshoot, so 760 ms leaves 10 ms
                // toward the next spawn. At most one group is added per firing, and only while the
                // manager holds fewer than 10000 hexagons and a free table entry exists.
                if (updateTime > 750 )
                {
                    updateTime -= 750;
                    if (hexagonsManager.GetHexagonsNum() < 10000)
                    {
                        // 空きスロットの検索
                        for (int i = 0; i < hexagonsTbl.Length; i++)
                        {
                            if (!hexagonsTbl[i].Enable)
                            {
                                hexagonsTbl[i].Initialize();
                                hexagonsManager.AddHexagons(hexagonsTbl[i]);
                                break;
                            }
                        }
                    }
                }

                // Updete runs on every frame the hexagons are shown, whether or not a group was
                // added.
                hexagonsManager.Updete(gameTime);
            }

  
        
                // Same accumulator pattern, firing one structural every 3000 ms; the timer stands
                // still while DispStructurals is false.
                if (visualizerParam.DispStructurals)
                {
                    addStructuralTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (addStructuralTime > 3000)
                    {
                        addStructuralTime -= 3000;
                        HexaManager.AddStructural();

                    }
                    HexaManager.Update(gameTime);
                }

            // One string every 5000 ms, again only while DispStrings is on.
            if (visualizerParam.DispStrings)
            {
                addStringTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (addStringTime > 5000)
                {
                    addStringTime -= 5000;
                    stringManager.AddString();
                }
                stringManager.Update(gameTime);
            }

            GamePadState gamepadstate = GamePad.GetState(PlayerIndex.One);
            // Trigger values range from 0 to 1, so a fully pressed trigger changes SampleScale by
            // 0.01 per frame, or 0.6 over 60 frames; the result is then clamped to no less than 0.
            scaleUp.SampleScale += gamepadstate.Triggers.Right * 0.01f;
            scaleUp.SampleScale -= gamepadstate.Triggers.Left * 0.01f;

            scaleUp.SampleScale = Math.Max(0, scaleUp.SampleScale);


        }



        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime, VisualizationData visualizationdata)
        {
            // The alpha-channel swaps for structurals and strings run before the fog passes and
            // the scene surface.
            if (visualizerParam.DispStructurals)
            {
                HexaManager.DrawSwapAlphaChannel();
            }
            if (visualizerParam.DispStrings)
            {
                stringManager.DrawSwapAlphaChannel();
            }


            // ノイズマップ作成
        //	モデルなので、フラグメントが走る。
        //　　3D空間で、ぼかす方法思いつかなかったので、無理やり。

            effVolumeFog.NoisePow = 7.5f * (1f/10000000f);
             // First fog pass (Begin(true)): the box model, scaled 150×100×10 and moved to z = 16,
             // is drawn with the scrolling noiseUV[1] offset; NoisePow is 7.5 × 10⁻⁷ in both
             // passes.
             effVolumeFog.Begin(true);
             effVolumeFog.DrawVolumeFogModel(modelVFogBox,
                     Matrix.CreateScale(150, 100, 10) * Matrix.CreateTranslation(0,0,16),
                     view,
                     projection,
                     null,
                     noiseUV[1]);
             effVolumeFog.End(true);

              effVolumeFog.NoisePow =  7.5f * (1f / 10000000f);
              // Second pass (Begin(false)) draws the same box with no offset and then the
              // noises[1] texture. Both passes finish before the scene, which reads FogNearTexture
              // and FogFarTexture.
              effVolumeFog.Begin(false);
              effVolumeFog.DrawVolumeFogModel(modelVFogBox,
                      Matrix.CreateScale(150, 100, 10) * Matrix.CreateTranslation(0, 0, 16),
                      view,
                      projection,
                      null,
                      Vector2.Zero);
              effVolumeFog.DrawNoise(noises[1].GetTexture());
              effVolumeFog.End(false);




            //　シーン作成
            sceneBackBuffer.Begin();

            // The scene surface is cleared to the fog colour with depth 1, so areas that nothing
            // covers show the fog colour.
            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, visualizerParam.FogColor, 1.0f, 0);

            // The background is drawn first; then each enabled kind receives this frame's view and
            // projection before drawing with the same fog textures.
            backGround.Draw(gameTime, effVolumeFog.FogNearTexture, effVolumeFog.FogFarTexture);



            if (visualizerParam.DispHexagons)
            {
                hexagonsManager.View = view;
                hexagonsManager.Projection = projection;
                hexagonsManager.Draw(gameTime, effVolumeFog.FogNearTexture, effVolumeFog.FogFarTexture);
            }
            if (visualizerParam.DispStructurals)
            {
                HexaManager.View = view;
                HexaManager.Projection = projection;
                HexaManager.Draw(gameTime, effVolumeFog.FogNearTexture, effVolumeFog.FogFarTexture);
            }
            if (visualizerParam.DispStrings)
            {
                stringManager.View = view;
                stringManager.Projection = projection;
                stringManager.Draw(gameTime, effVolumeFog.FogNearTexture, effVolumeFog.FogFarTexture);
            }
            sceneBackBuffer.End();
            // After the surface ends, the current target is cleared to the fog colour and ScaleUp
            // draws the scene texture over it with filtering off.
            GraphicsDevice.Clear( ClearOptions.Target, visualizerParam.FogColor, 1.0f, 0);

            scaleUp.EnableFilter = false;
            scaleUp.Texture = sceneBackBuffer.GetTexture();
            scaleUp.Draw();



           // Only the depth buffer is cleared here, so the White colour argument has no effect.
           GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.White, 1.0f, 0);


            
        }

        #endregion



        /// <summary>
        /// Matches Visualizer.CreateFunction, so it can serve as the factory for this visualizer
        /// type.
        /// </summary>
        public static Abi_2.Stage.Visualizer CreateVisualizer(Game game)
        {
            return new HexaVisualizer(game);
        }

        delegate void DisposeFunc();
    }
}
